using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Resources;

public sealed partial class KeepAwakeForm : Form
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct PowerBroadcastSetting
    {
        public Guid PowerSettingGuid;

        public int DataLength;
    }

    [DllImport("User32", EntryPoint = "RegisterPowerSettingNotification", CallingConvention = CallingConvention.StdCall)]
    private static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, int Flags);

    [DllImport("User32", EntryPoint = "UnregisterPowerSettingNotification", CallingConvention = CallingConvention.StdCall)]
    private static extern bool UnregisterPowerSettingNotification(IntPtr Handle);

    [DllImport("PowrProf.dll")]
    private static extern uint PowerSetActiveScheme(IntPtr UserRootPowerKey, ref Guid SchemeGuid);

    [DllImport("AsmDll.dll", SetLastError = false)]
    public static extern int AsmAdd(int a, int b);
    [DllImport("AsmDll2.dll", SetLastError = false)]
    public static extern int AsmAdd2(int a, int b);
    [DllImport("Kernel32.DLL", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern ExecutionState SetThreadExecutionState(ExecutionState esFlags);

    private string version = "1.2.2";

    private System.Windows.Forms.Timer timerR;
    private AppSettings settings;
    private IntPtr hPowerSettingChange;
    private IntPtr hPowerSettingOverlayChange;
    private IntPtr hPowerSettingSetActive;
    private IntPtr hPowerSettingFriendlyName;
    private bool firstrun = false;
    private bool complete = false;
    private bool enablewatcher = false;
    private TrayMenuBuilder trayMenuBuilder;

    public bool KeepAwakeEnabled = true;
    public int TimeoutMinutes = 0;
    public int RemainingSeconds;
    private bool isclosable;

    private IContainer components;
    private NotifyIcon notifyIcon1;
    private ContextMenuStrip contextMenuStrip1;
    private ToolStripMenuItem Exit;
    private ToolStripMenuItem slmodeToolStripMenuItem;
    private Button button_save;
    private TextBox textBox1;
    private PictureBox pictureBox1;
    private ToolStripMenuItem setminToolStripMenuItem;
    private ToolStripMenuItem setmaxToolStripMenuItem;
    private ToolStripMenuItem chargebatteryToolStripMenuItem1;
    private ToolStripMenuItem unchargebatteryToolStripMenuItem1;
    private ToolStripMenuItem setembwdtoToolStripMenuItem;
    private ToolStripMenuItem toolStripMenuItem1;
    private Button disable_balanced;
    private ToolStripSeparator toolStripSeparator2;
    private ToolStripSeparator toolStripSeparator1;

    private Guid GUID_POWERSCHEME_PERSONALITY = new Guid(0x245d8541, 0x3943, 0x4422, 0xb0, 0x25, 0x13, 0xa7, 0x84, 0xf6, 0x79, 0xb7);
    private Guid GUID_MAX_POWER_SAVINGS = new Guid(0xa1841308, 0x3541, 0x4fab, 0xbc, 0x81, 0xf7, 0x15, 0x56, 0xf2, 0x0b, 0x4a);
    private Guid GUID_MIN_POWER_SAVINGS = new Guid(0x8c5e7fda, 0xe8bf, 0x4a96, 0x9a, 0x85, 0xa6, 0xe2, 0x3a, 0x8c, 0x63, 0x5c);
    private Guid GUID_TYPICAL_POWER_SAVINGS = new Guid(0x381b4222, 0xf694, 0x41f0, 0x96, 0x85, 0xff, 0x5b, 0xb2, 0x60, 0xdf, 0x2e);

    public KeepAwakeForm()
    {
        InitializeComponent();
    }

    [STAThread]
    private static void Main()
    {
        Application.Run(new KeepAwakeForm());
    }

    private void InitializeComponent()
    {
        components = new Container();
        slmodeToolStripMenuItem = new ToolStripMenuItem("Keep awake", null, (s, e) => SetKeepAwake(!KeepAwakeEnabled));
        setminToolStripMenuItem = new ToolStripMenuItem("High performance", null, (s, e) => PowerSetActiveScheme(IntPtr.Zero, ref GUID_MIN_POWER_SAVINGS));
        setmaxToolStripMenuItem = new ToolStripMenuItem("Power saver", null, (s, e) => PowerSetActiveScheme(IntPtr.Zero, ref GUID_MAX_POWER_SAVINGS));
        Exit = new ToolStripMenuItem("Exit", null, Exit_Click);
        contextMenuStrip1 = new ContextMenuStrip(components) { Items = { slmodeToolStripMenuItem, setminToolStripMenuItem, setmaxToolStripMenuItem, Exit } };
        notifyIcon1 = new NotifyIcon(components) { Icon = Icon, ContextMenuStrip = contextMenuStrip1, Visible = true };
        notifyIcon1.DoubleClick += (s, e) => Show();
        Controls.Add(disable_balanced = new Button { Dock = DockStyle.Top });
        disable_balanced.Click += (s, e) => SetWatcher(!enablewatcher);
        Text = "BoosterPlanWatcher " + version;
        Load += KeepAwakeForm_Load;
        FormClosing += KeepAwakeForm_FormClosing;
    }

    private void KeepAwakeForm_Load(object sender, EventArgs e)
    {
        settings = new AppSettings();
        trayMenuBuilder = new TrayMenuBuilder();
        hPowerSettingChange = RegisterPowerSettingNotification(Handle, ref GUID_POWERSCHEME_PERSONALITY, 0);
        SetWatcher(settings.DisableBalanced);
        SetKeepAwake(KeepAwakeEnabled);
    }

    private void SetKeepAwake(bool enabled)
    {
        KeepAwakeEnabled = enabled;
        SetThreadExecutionState(ExecutionState.Continuous | (enabled ? ExecutionState.SystemRequired : 0));
        trayMenuBuilder.Update(slmodeToolStripMenuItem, this);
    }

    private void SetWatcher(bool enabled)
    {
        enablewatcher = enabled;
        settings.DisableBalanced = enabled;
        disable_balanced.Text = enabled ? "Allow Balanced plan" : "Disable Balanced plan";
    }

    private void PowerEvents(ref Message m)
    {
        if ((int)m.WParam == 0x8013 && enablewatcher
            && Marshal.PtrToStructure<PowerBroadcastSetting>(m.LParam).PowerSettingGuid == GUID_POWERSCHEME_PERSONALITY
            && Marshal.PtrToStructure<Guid>(m.LParam + 20) == GUID_TYPICAL_POWER_SAVINGS)
        {
            PowerSetActiveScheme(IntPtr.Zero, ref GUID_MIN_POWER_SAVINGS);
        }
    }

    private void Exit_Click(object sender, EventArgs e)
    {
        notifyIcon1.Visible = false;
        isclosable = true;
        UnregisterPowerSettingNotification(hPowerSettingChange);
        Close();
    }

    private void KeepAwakeForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        e.Cancel = !isclosable && e.CloseReason == CloseReason.UserClosing;
        Hide();
    }

    protected override void WndProc(ref Message m)
    {
        if (m.Msg == 0x218)
        {
            PowerEvents(ref m);
        }
        base.WndProc(ref m);
    }

    protected override void Dispose(bool disposing)
    {     
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}

[Flags]
public enum ExecutionState : uint
{
    Continuous = 0x80000000,
    SystemRequired = 0x00000001
}

internal sealed class TrayMenuBuilder
{
    internal void Update(ToolStripMenuItem keepAwakeItem, KeepAwakeForm form)
    {
        keepAwakeItem.Checked = form.KeepAwakeEnabled;
    }
}

internal sealed class AppSettings
{
    private const string KeyName = @"HKEY_CURRENT_USER\Software\BoosterPlanWatcher";

    internal bool DisableBalanced
    {
        get { return Equals(Registry.GetValue(KeyName, "DisableBalanced", 0), 1); }
        set { Registry.SetValue(KeyName, "DisableBalanced", value ? 1 : 0); }
    }
}

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
[DebuggerNonUserCode]
internal sealed class ResourceStrings
{
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    internal ResourceStrings()
    {
    }
}
