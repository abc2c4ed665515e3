using System;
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
    private readonly string mailbox = System.IO.Path.GetTempFileName();
    private System.Windows.Forms.Form window;

    public AddinTests()
    {
      System.IO.File.WriteAllLines(this.mailbox, new[] { "Mailbox/Inbox/Projects/2026", "Team/Inbox/Orders", "Archive.pst/Old", "rule News", "rule Boss" });
      Program.Main(new[] { "/register", AddinDll });
      Rule.Executed.Clear();
    }

    public void Dispose()
    {
      this.window?.Close();
      Program.Main(new[] { "/unregister", AddinDll });
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinModule.sSubKey))
      {
        foreach (string name in new[] { "Rules", "Frequency", "AutoRunEnabled", "RegistrationCode" }) key.DeleteValue(name, false);
      }
      System.IO.File.Delete(this.mailbox);
    }

    internal static void WriteSetting(string name, object value)
    {
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinModule.sSubKey))
      {
        key.SetValue(name, value);
      }
    }

    internal AddinModule Start(params string[] rules)
    {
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

    [Theory]
    [InlineData(60, null, 60000)]
    [InlineData(5, "wrong code", 10000)]
    [InlineData(4000, null, 10000)]
    [InlineData(null, null, 10000)]
    public void StartupSetsTheIntervalAndKeepsAutoRunOffWithoutAValidCode(int? frequency, string code, double interval)
    {
      if (frequency != null) AddinTests.WriteSetting("Frequency", frequency.Value);
      if (code != null) AddinTests.WriteSetting("RegistrationCode", code);
      AddinTests.WriteSetting("AutoRunEnabled", 1);
      AddinModule module = this.Start("False\aNews\a\aMailbox/Inbox,Mailbox\aAll Messages");
      Assert.Equal(interval, module.aTimer.Interval);
      Assert.False(module.aTimer.Enabled);
      Assert.Equal(0, module.adxRibbonButtonRun.Image);
      Assert.False(module.adxRibbonButtonRun.Enabled);
    }

    [Fact]
    public void RunExecutesTheCheckedEntriesOnTheirFoldersWithTheirOption()
    {
      AddinModule module = this.Start(
        "True\aNews\a\aMailbox/Inbox,Mailbox\a",
        "True\anews\a\aMailbox/Inbox,Mailbox Team/Inbox/Orders,Team\aUnread Messages",
        "False\aBoss\a\aMailbox/Inbox,Mailbox\aAll Messages",
        "True\aBoss\a\aMailbox/Inbox/Projects/2026,Mailbox Mailbox/Drafts Mailbox/Outbox,Mailbox,x\aRead Messages",
        "True\aBoss\a\aMailbox/Drafts,Mailbox");
      Assert.True(module.adxRibbonButtonRun.Enabled);
      this.Click("Run");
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
      module.aTimer.AutoReset = false;
      module.aTimer.Interval = 1;
      System.Action tick = () =>
      {
        module.aTimer.Enabled = true;
        Assert.True(ticked.WaitOne(5000));
      };
      tick();
      tick();
      Assert.Single(Rule.Executed);
      this.Click("New mail");
      tick();
      tick();
      Assert.Equal(2, Rule.Executed.Count);
    }
  }
}
