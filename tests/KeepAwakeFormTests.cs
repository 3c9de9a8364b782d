/*
 * xUnit tests that open a KeepAwakeForm, reach its private fields by reflection, click its menu
 * items or feed it a crafted window message, and then check the last line of win32.log. xUnit
 * builds a new class instance per test, so each test gets its own shown form.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

public class KeepAwakeFormTests
{
    KeepAwakeForm form = new KeepAwakeForm();

    public KeepAwakeFormTests() => form.Show();

    /// <summary>
    /// GetDeclaredField finds fields of the form's own type, private ones included; dynamic lets
    /// callers use PerformClick or Checked without casts.
    /// </summary>
    dynamic Field(string name) => form.GetType().GetTypeInfo().GetDeclaredField(name).GetValue(form);

    /// <summary>
    /// Reads the whole log, so each assertion relies on the action just taken writing the newest
    /// line.
    /// </summary>
    static string Last() => File.ReadAllLines("win32.log").Last();

    string Click(string name)
    {
        Field(name).PerformClick();
        return Last();
    }

    string Broadcast(int wParam, string plan = "GUID_TYPICAL_POWER_SAVINGS")
    {
        // The plan GUID goes at offset 20, after the 16-byte setting GUID and four further bytes.
        var p = Marshal.AllocHGlobal(36);
        Marshal.StructureToPtr(Field("GUID_POWERSCHEME_PERSONALITY"), p, false);
        Marshal.StructureToPtr(Field(plan), p + 20, false);
        var m = Message.Create(form.Handle, 0x218, (IntPtr)wParam, p);
        form.WindowTarget.OnMessage(ref m);
        return Last();
    }

    [Fact]
    public void KeepAwakeTurnsOffWithItsCheckMark()
    {
        Assert.Equal("SetThreadExecutionState 80000000", Click("slmodeToolStripMenuItem"));
        Assert.False(Field("slmodeToolStripMenuItem").Checked);
    }

    [Fact]
    public void ClosingHidesAndExitUnregisters()
    {
        form.Close();
        Assert.False(form.Visible || form.IsDisposed);
        Assert.StartsWith("Unregister", Click("Exit"));
    }

    [Fact]
    public void PlanItemsSetTheirPlans()
    {
        Assert.Equal("PowerSetActiveScheme 8c5e7fda", Click("setminToolStripMenuItem"));
        Assert.Equal("PowerSetActiveScheme a1841308", Click("setmaxToolStripMenuItem"));
    }

    [Fact]
    public void WatcherLeavesBalancedOnlyWhileOn()
    {
        // Turns the watcher off first, so the next broadcast meets it off before the click turns
        // it back on.
        if (Field("enablewatcher")) Click("disable_balanced");
        Broadcast(0x8013);
        Click("disable_balanced");
        Broadcast(0x12);
        Assert.Equal("SetThreadExecutionState 80000001", Broadcast(0x8013, "GUID_MIN_POWER_SAVINGS"));
        Assert.Equal("PowerSetActiveScheme 8c5e7fda", Broadcast(0x8013));
    }
}
