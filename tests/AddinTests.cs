/*
 * Tests the RunAnyRule add-in end to end. Each test registers the add-in through Program.Main,
 * writes settings under AddinModule.sSubKey in HKEY_CURRENT_USER, and opens the Outlook window
 * from Program.Start on a temporary mailbox file. It then clicks buttons and drives modal dialogs
 * with timers. Results come from the static Rule.Executed log, the module's timer and the Run
 * button. The constructor and Dispose wrap every test, and the assembly turns off parallel runs
 * because this registry state and the log are shared.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RunAnyRule.Tests
{
  /// <summary>
  /// Each test registers the add-in and starts it in the stand-in Outlook, as a user would.
  /// </summary>
  public class AddinTests : IDisposable
  {
    private const string AddinKey = @"Software\Microsoft\Office\Outlook\Addins\RunAnyRule.AddinModule";
    private static readonly string AddinDll = typeof(AddinModule).Assembly.Location;
    /// <summary>
    /// GetTempFileName creates an empty file, which the constructor fills before any window reads
    /// it.
    /// </summary>
    private readonly string mailbox = System.IO.Path.GetTempFileName();
    private System.Windows.Forms.Form window;

    public AddinTests()
    {
      // Folder paths begin with their store name, and there is one "rule" line per rule. Only
      // Mailbox and Team later show as tree roots.
      System.IO.File.WriteAllLines(this.mailbox, new[] { "Mailbox/Inbox/Projects/2026", "Mailbox/Notes", "Team/Inbox/Orders", "Archive.pst/Old", "rule News", "rule Boss" });
      Program.Main(new[] { "/register", AddinDll });
      // The log is static, so it would otherwise still hold runs from earlier tests.
      Rule.Executed.Clear();
    }

    public void Dispose()
    {
      this.window?.Close();
      Program.Main(new[] { "/unregister", AddinDll });
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinModule.sSubKey))
      {
        // Passing false makes a missing value no error. This lets the next test start from
        // defaults, such as 10000 ms when Frequency is absent.
        foreach (string name in new[] { "Rules", "Frequency", "AutoRunEnabled", "RegistrationCode" }) key.DeleteValue(name, false);
      }
      System.IO.File.Delete(this.mailbox);
    }

    /// <summary>
    /// SetValue stores a string array as a multi-string and an int as a DWORD.
    /// </summary>
    internal static void WriteSetting(string name, object value)
    {
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinModule.sSubKey))
      {
        key.SetValue(name, value);
      }
    }

    /// <summary>
    /// An entry has five fields split by \a: a checked flag, the rule name, the shown paths,
    /// space-separated folder IDs written path,store, and the run option. These match the five grid
    /// columns in the launcher test.
    /// </summary>
    internal AddinModule Start(params string[] rules)
    {
      // These are written before Program.Start so that the add-in reads them at startup. With no
      // arguments, an empty list is stored.
      AddinTests.WriteSetting("Rules", rules);
      this.window = Program.Start(this.mailbox);
      this.window.Show();
      return AddinModule.CurrentInstance;
    }

    /// <summary>
    /// Clicks the button of the stand-in Outlook's window with that caption.
    /// </summary>
    internal void Click(string text)
    {
      AddinTests.FindButton(this.window, text).PerformClick();
    }

    /// <summary>
    /// Searches nested controls depth-first. The first button with exactly that text wins, and null
    /// means none matched.
    /// </summary>
    private static System.Windows.Forms.Button FindButton(System.Windows.Forms.Control parent, string text)
    {
      foreach (System.Windows.Forms.Control control in parent.Controls)
      {
        System.Windows.Forms.Button button = control as System.Windows.Forms.Button;
        if (button != null && button.Text == text) return button;
        button = AddinTests.FindButton(control, text);
        if (button != null) return button;
      }
      return null;
    }

    /// <summary>
    /// A step of Drive: it acts on the newest visible form once that is a T.
    /// </summary>
    internal static Func<System.Action> On<T>(System.Action<T> step) where T : Form
    {
      return () =>
      {
        // The cast gives null when the newest visible form has another type, so the step keeps
        // waiting.
        T form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible) as T;
        return form == null ? null : (System.Action)(() => step(form));
      };
    }

    /// <summary>
    /// Drives modal dialogs: each step waits on a timer of its own, and starts the next step's timer
    /// before it acts, since a step that opens a dialog returns only when that dialog closes.
    /// </summary>
    internal static void Drive(params Func<System.Action>[] steps)
    {
      if (steps.Length == 0) return;
      // A Windows Forms timer ticks on the UI thread, including inside a modal dialog's message
      // loop.
      Timer timer = new Timer() { Interval = 50 };
      timer.Tick += (sender, e) =>
      {
        System.Action act = steps[0]();
        // The form is not up yet, so this timer keeps running and probes again in 50 ms.
        if (act == null) return;
        timer.Dispose();
        // In the launcher test, the Form1 step's cell click opens Form3 and returns only when
        // Form3 closes, so the Form3 step must already be ticking.
        AddinTests.Drive(steps.Skip(1).ToArray());
        act();
      };
      timer.Start();
    }

    private static string[] Texts(TreeNodeCollection nodes)
    {
      return nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
    }

    [Fact]
    public void RegisterWritesTheAddinKeyAndUnregisterRemovesIt()
    {
      using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddinKey))
      {
        Assert.Equal(3, key.GetValue("LoadBehavior"));
        Assert.Equal("RunAnyRule", key.GetValue("FriendlyName"));
        Assert.Equal(AddinDll, key.GetValue("Path"));
      }
      Program.Main(new[] { "/unregister", AddinDll });
      Assert.Null(Registry.CurrentUser.OpenSubKey(AddinKey));
    }

    /// <summary>
    /// A Frequency of 60 becomes 60000 ms, while 5 and 4000 give 10000, the same as a missing
    /// value.
    /// </summary>
    [Theory]
    [InlineData(60, null, 60000)]
    [InlineData(5, "wrong code", 10000)]
    [InlineData(4000, null, 10000)]
    [InlineData(null, null, 10000)]
    public void StartupSetsTheIntervalAndKeepsAutoRunOffWithoutAValidCode(int? frequency, string code, double interval)
    {
      if (frequency != null) AddinTests.WriteSetting("Frequency", frequency.Value);
      if (code != null) AddinTests.WriteSetting("RegistrationCode", code);
      // Auto-run is switched on so that the timer staying off shows the missing valid code wins.
      AddinTests.WriteSetting("AutoRunEnabled", 1);
      // The only entry is unchecked, so Run stays disabled.
      AddinModule module = this.Start("False\aNews\a\aMailbox/Inbox,Mailbox\aAll Messages");
      Assert.Equal(interval, module.aTimer.Interval);
      Assert.False(module.aTimer.Enabled);
      Assert.Equal(0, module.adxRibbonButtonRun.Image);
      Assert.False(module.adxRibbonButtonRun.Enabled);
    }

    [Fact]
    public void RunExecutesTheCheckedEntriesOnTheirFoldersWithTheirOption()
    {
      // As traced in the log below: an empty option runs as olRuleExecuteAll, and lower-case news
      // still runs rule News. The unchecked entry runs nothing. Of the fourth entry's IDs, only
      // Projects/2026 runs; the store-less Drafts ID and the Outbox ID with an extra ,x part do
      // not. The four-field fifth entry runs nothing.
      AddinModule module = this.Start(
        "True\aNews\a\aMailbox/Inbox,Mailbox\a",
        "True\anews\a\aMailbox/Inbox,Mailbox Team/Inbox/Orders,Team\aUnread Messages",
        "False\aBoss\a\aMailbox/Inbox,Mailbox\aAll Messages",
        "True\aBoss\a\aMailbox/Inbox/Projects/2026,Mailbox Mailbox/Drafts Mailbox/Outbox,Mailbox,x\aRead Messages",
        "True\aBoss\a\aMailbox/Drafts,Mailbox");
      Assert.True(module.adxRibbonButtonRun.Enabled);
      this.Click("Run");
      // Lines follow entry order, then folder order, and each ID path,store becomes \\store\path.
      Assert.Equal(new[] {
        @"Rule 'News' executed on \\Mailbox\Inbox (olRuleExecuteAll)",
        @"Rule 'News' executed on \\Mailbox\Inbox (olRuleExecuteOnlyUnreadMessages)",
        @"Rule 'News' executed on \\Team\Inbox\Orders (olRuleExecuteOnlyUnreadMessages)",
        @"Rule 'Boss' executed on \\Mailbox\Inbox\Projects\2026 (olRuleExecuteOnlyReadMessages)" }, Rule.Executed);
      Assert.True(module.adxRibbonButtonRun.Enabled);
    }

    [Fact]
    public void ATimerTickRunsTheCheckedRulesOnlyAfterNewMail()
    {
      AddinModule module = this.Start("True\aNews\a\aMailbox/Inbox,Mailbox\aAll Messages");
      System.Threading.AutoResetEvent ticked = new System.Threading.AutoResetEvent(false);
      module.aTimer.Elapsed += (sender, e) => ticked.Set();
      // With AutoReset false and a 1 ms interval, each Enabled = true gives one prompt tick.
      module.aTimer.AutoReset = false;
      module.aTimer.Interval = 1;
      System.Action tick = () =>
      {
        module.aTimer.Enabled = true;
        Assert.True(ticked.WaitOne(5000));
        // This pumps pending window messages before the next check.
        Application.DoEvents();
      };
      tick();
      tick();
      // Two ticks with no new mail in between ran the rule once.
      Assert.Single(Rule.Executed);
      this.Click("New mail");
      tick();
      tick();
      // After New mail, two ticks add exactly one run.
      Assert.Equal(2, Rule.Executed.Count);
    }

    [Fact]
    public void TheLauncherSavesWhatRunThenExecutesAndCancelStoresNothing()
    {
      AddinModule module = this.Start();
      Assert.False(module.adxRibbonButtonRun.Enabled);
      AddinTests.Drive(
        AddinTests.On<Form1>(f1 =>
        {
          // Row 1 is Boss, because the grid lists News and then Boss from the mailbox file.
          f1.dataGridView1.Rows[1].Cells[0].Value = true;
          f1.dataGridView1.Rows[1].Cells[4].Value = "Unread Messages";
          // OnCellClick is protected, so reflection raises a click on column 2, the paths cell,
          // which opens Form3.
          typeof(DataGridView).GetMethod("OnCellClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(f1.dataGridView1, new object[] { new DataGridViewCellEventArgs(2, 1) });
        }),
        AddinTests.On<Form3>(f3 => f3.buttonFolders.PerformClick()),
        AddinTests.On<Form4>(f4 =>
        {
          // Projects can only be checked after expanding Inbox loads it.
          f4.treeView1.Nodes[0].Nodes[0].Expand();
          f4.treeView1.Nodes[0].Nodes[0].Nodes[0].Checked = true;
          f4.treeView1.Nodes[0].Nodes[1].Checked = true;
          f4.DialogResult = DialogResult.OK;
        }),
        AddinTests.On<Form3>(f3 => f3.buttonOK.PerformClick()),
        AddinTests.On<Form1>(f1 => f1.buttonOK.PerformClick()));
      // Drive is armed first because Form1 opens modally and this click returns only when it
      // closes.
      this.Click("Manage rules to run");
      Assert.True(module.adxRibbonButtonRun.Enabled);
      this.Click("Run");
      Assert.Equal(new[] {
        @"Rule 'Boss' executed on \\Mailbox\Inbox\Projects (olRuleExecuteOnlyUnreadMessages)",
        @"Rule 'Boss' executed on \\Mailbox\Drafts (olRuleExecuteOnlyUnreadMessages)" }, Rule.Executed);

      object saved = Form1.ReadRegValue("Rules", null);
      object[] shown = null;
      System.Action<System.Action<Form1>> open = step =>
      {
        AddinTests.Drive(AddinTests.On<Form1>(f1 =>
        {
          shown = f1.dataGridView1.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>().Select(c => c.Value)).ToArray();
          step(f1);
        }));
        this.Click("Manage rules to run");
      };
      // Boss holds its shown paths joined by "; " and its IDs joined by spaces.
      object[] stored = new object[] { false, "News", "", "", "All Messages", true, "Boss", @"\\Mailbox\Inbox\Projects; \\Mailbox\Drafts", "Mailbox/Inbox/Projects,Mailbox Mailbox/Drafts,Mailbox", "Unread Messages" };
      open(f1 =>
      {
        f1.dataGridView1.Rows[1].Cells[0].Value = false;
        f1.buttonCancel.PerformClick();
      });
      Assert.Equal(stored, shown);
      // Unchecking and then cancelling left the saved entries unchanged.
      Assert.Equal(saved, Form1.ReadRegValue("Rules", null));
      open(f1 => f1.buttonCancel.PerformClick());
      // Boss still shows as checked, so the cancelled edit was dropped.
      Assert.Equal(stored, shown);
      Assert.True(module.adxRibbonButtonRun.Enabled);
    }

    [Fact]
    public void TheFolderTreeShowsTheExchangeMailboxesDefaultFoldersAndTheListedFoldersChecked()
    {
      this.Start();
      using (Form3 f3 = new Form3("News", "Mailbox/Inbox,Mailbox Mailbox/Inbox/Projects,Mailbox"))
      using (Form4 f4 = new Form4(f3))
      {
        f4.Show();
        TreeNodeCollection roots = f4.treeView1.Nodes;
        Assert.Equal(new[] { "Mailbox", "Team" }, AddinTests.Texts(roots));
        // Only the six default folders appear, in this order, and Mailbox/Notes from the file is
        // not among them. Only the listed Inbox is checked.
        Assert.Equal(new[] { "Inbox", "Drafts", "Sent Items", "Deleted Items", "Junk Email", "Outbox" }, AddinTests.Texts(roots[0].Nodes));
        Assert.Equal(new[] { true, false, false, false, false, false }, roots[0].Nodes.Cast<TreeNode>().Select(n => n.Checked));
        roots[0].Nodes[0].Expand();
        // Projects appears only after Expand, and it is checked because its ID is listed.
        Assert.Equal(new[] { "Projects" }, AddinTests.Texts(roots[0].Nodes[0].Nodes));
        Assert.True(roots[0].Nodes[0].Nodes[0].Checked);
        roots[0].Nodes[0].Nodes[0].Checked = false;
        roots[0].Nodes[0].Collapse();
        roots[0].Nodes[0].Expand();
        // Collapsing and re-expanding keeps the uncheck rather than restoring it from the listed
        // IDs.
        Assert.False(roots[0].Nodes[0].Nodes[0].Checked);
      }
    }

    [Fact]
    public void TheFolderListTakesBackTheTreeAndKeepsTheFoldersNeverLoaded()
    {
      this.Start();
      using (Form3 f3 = new Form3("News", "Mailbox/Inbox,Mailbox Mailbox/Inbox/Projects/2026,Mailbox"))
      {
        AddinTests.Drive(
          AddinTests.On<Form3>(f => f.buttonFolders.PerformClick()),
          AddinTests.On<Form4>(f4 =>
          {
            f4.treeView1.Nodes[0].Nodes[0].Checked = false;
            f4.treeView1.Nodes[0].Nodes[1].Checked = true;
            f4.DialogResult = DialogResult.OK;
          }),
          AddinTests.On<Form3>(f => f.buttonOK.PerformClick()));
        // ShowDialog blocks, so the Drive above must already be armed.
        Assert.Equal(DialogResult.OK, f3.ShowDialog());
        // Inbox is dropped, and the never-expanded 2026 folder stays ahead of the newly checked
        // Drafts.
        Assert.Equal(@"\\Mailbox\Inbox\Projects\2026; \\Mailbox\Drafts", f3.FolderPaths);
        Assert.Equal("Mailbox/Inbox/Projects/2026,Mailbox Mailbox/Drafts,Mailbox", f3.FolderIDs);
      }
    }
  }
}
