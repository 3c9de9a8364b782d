using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

public class KeepAwakeFormTests
{
    private KeepAwakeForm form = new KeepAwakeForm();

    public KeepAwakeFormTests()
    {
        form.Show();
    }

    private dynamic Field(string name) => typeof(KeepAwakeForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

    private static string Last() => File.ReadAllLines("win32.log").Last();

    private string Click(string name)
    {
        Field(name).PerformClick();
        return Last();
    }

    [Fact]
    public void KeepAwakeTurnsOffWithItsCheckMark()
    {
        Assert.Equal("SetThreadExecutionState 80000001", Last());
        Assert.Equal("SetThreadExecutionState 80000000", Click("slmodeToolStripMenuItem"));
        Assert.False(Field("slmodeToolStripMenuItem").Checked);
    }

    [Fact]
    public void ClosingHidesAndExitUnregisters()
    {
        form.Close();
        Assert.False(form.Visible || form.IsDisposed);
        Assert.StartsWith("UnregisterPowerSettingNotification", Click("Exit"));
    }

    [Fact]
    public void PlanItemsSetTheirPlans()
    {
        Assert.Equal("PowerSetActiveScheme 8c5e7fda", Click("setminToolStripMenuItem"));
        Assert.Equal("PowerSetActiveScheme a1841308", Click("setmaxToolStripMenuItem"));
    }
}
