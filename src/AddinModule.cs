/*
 * Runs chosen Outlook rules against chosen folders as an Outlook add-in, either from a ribbon
 * button or on a timer. AddinModule_AddinStartupComplete gets the MAPI namespace, the default
 * store and its rules, then builds the settings form f, whose registry reads supply the rule list
 * and the timer settings. RefreshRules counts the enabled entries to decide whether the Run button
 * is enabled. ExecuteRules matches each enabled entry to an Outlook rule by name and executes it
 * on each folder the entry lists. The NewMail event sets blnHandleIt, so a timer tick runs rules
 * only after new mail, while a button click always runs them.
 */
using System;
using AddinExpress.MSO;
using System.Runtime.InteropServices;

namespace RunAnyRule
{
  /// <summary>
  /// ProgId and Guid identify the module to COM, through which Office loads it; changing either
  /// makes it a different add-in.
  /// </summary>
  [ProgId("RunAnyRule.AddinModule")]
  [Guid("D1240FBD-A51C-4255-A9D7-518D6A24E300")]
  public class AddinModule : ADXAddinModule
  {
    private System.ComponentModel.IContainer components;
    private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroup2;
    internal AddinExpress.MSO.ADXRibbonButton adxRibbonButtonRun;
    private AddinExpress.MSO.ADXOutlookAppEvents adxOutlookAppEvents1;
    private AddinExpress.MSO.ADXRibbonDialogBoxLauncher adxRibbonDialogBoxLauncher1;
    private AddinExpress.MSO.ADXRibbonTab adxRibbonTabWExpl;
    private System.Windows.Forms.ImageList imageList1;

    public AddinModule()
    {
      System.Windows.Forms.Application.EnableVisualStyles();
      this.InitializeComponent();
    }

    /// <summary>
    /// Returns the container that owns the ribbon controls and the timer, creating one if none
    /// exists yet.
    /// </summary>
    public override System.ComponentModel.IContainer GetContainer()
    {
      if (this.components == null)
        this.components = new System.ComponentModel.Container();
      return this.components;
    }

    /// <summary>
    /// Runs during COM registration and hands the type to the add-in framework's own registration.
    /// </summary>
    [ComRegisterFunction()]
    public static void AddinRegister(System.Type t)
    {
      ADXAddinModule.ADXRegister(t);
    }

    [ComUnregisterFunction()]
    public static void AddinUnregister(System.Type t)
    {
      ADXAddinModule.ADXUnregister(t);
    }

    public override void UninstallControls()
    {
      base.UninstallControls();
    }

    /// <summary>
    /// The as-cast yields null if the framework's current module is not an AddinModule; Form4
    /// reaches oNS through this property.
    /// </summary>
    public static AddinModule CurrentInstance
    {
      get
      {
        return ADXAddinModule.CurrentInstance as AddinModule;
      }
    }

    public Microsoft.Office.Interop.Outlook._Application OutlookApp
    {
      get
      {
        return this.HostApplication as Microsoft.Office.Interop.Outlook._Application;
      }
    }

    /// <summary>
    /// Set once at startup and left null if the MAPI namespace could not be obtained; Form4 reads
    /// it to list stores and folders.
    /// </summary>
    internal Microsoft.Office.Interop.Outlook.NameSpace oNS = null;

    /// <summary>
    /// Settings are kept under this subkey of the current user's hive.
    /// </summary>
    static internal readonly Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser;
    static internal readonly string sSubKey = @"SOFTWARE\GarnoVo\RunAnyRule";

    private Microsoft.Office.Interop.Outlook.Store st = null;
    internal Microsoft.Office.Interop.Outlook.MAPIFolder fldInbox = null;
    private Microsoft.Office.Interop.Outlook.Rules myRules = null;
    private int CheckedRulesCount = 0;
    /// <summary>
    /// Starts true, so the first timer tick after startup runs the rules even if no mail has
    /// arrived yet.
    /// </summary>
    private bool blnHandleIt = true;
    private Form1 f = null;
    private Form2 f2 = null;
    internal System.Timers.Timer aTimer = null;
    private System.Threading.SynchronizationContext uiContext = null;

    /// <summary>
    /// Early returns leave f, aTimer and f2 null, so ExecuteRules and RefreshRules depend on startup
    /// getting past the namespace and store checks, and the launcher then does nothing.
    /// </summary>
    private void AddinModule_AddinStartupComplete(object sender, System.EventArgs e)
    {
      try
      {
        this.oNS = this.OutlookApp.GetNamespace("MAPI");
      }
      catch { }
      if (this.oNS == null) return;
      try
      {
        this.st = this.oNS.DefaultStore;
      }
      catch { }
      if (this.st == null) return;
      try
      {
        this.fldInbox = this.st.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox);
      }
      catch { }
      // f must exist before RefreshRules, which reads the rule list through it; swapping these two
      // lines would throw on a null f.
      f = new Form1(oNS);
      this.RefreshRules(true);
      aTimer = new System.Timers.Timer();
      // Disposed with the module, so the timer stops when the add-in shuts down.
      this.components.Add(aTimer);
      this.uiContext = new System.Windows.Forms.WindowsFormsSynchronizationContext();
      aTimer.Elapsed += OnTimedEvent;
      // Frequency is in seconds, so a stored 300 gives 300 * 1000 = 300000 ms. A failed read
      // leaves 0, and any value outside the form's numeric range falls back to its Minimum.
      double dbl = 0;
      try
      {
        dbl = f.ReadRegDword("Frequency");
      }
      catch { }
      if (dbl < (double)f.numericUpDown1.Minimum || dbl > (double)f.numericUpDown1.Maximum)
      {
        dbl = (double)f.numericUpDown1.Minimum;
      }
      aTimer.Interval = dbl * 1000;
      int i = 0;
      try
      {
        i = f.ReadRegDword("AutoRunEnabled");
      }
      catch { }
      // Auto run is kept only when the version label set by codecheck ends with "Pro"; otherwise i
      // is forced to 0 whatever the registry holds.
      f2 = new Form2();
      if (f2 != null)
      {
        f2.codecheck();
        if (!f2.toolStripStatusLabelVersion.Text.EndsWith("Pro"))
        {
          i = 0;
        }
      }
      // Only the value 1 turns the timer on; image index 1 is the auto-run icon in imageList1.
      if (i == 1)
      {
        aTimer.Enabled = true;
        this.adxRibbonButtonRun.SuperTip = "Auto Run is enabled";
        this.adxRibbonButtonRun.Image = 1;
      }
      else
      {
        aTimer.Enabled = false;
        this.adxRibbonButtonRun.SuperTip = "";
        this.adxRibbonButtonRun.Image = 0;
      }
    }

    /// <summary>
    /// Comes on a thread-pool thread from System.Timers.Timer; the run, without a progress dialog, is
    /// posted to the thread that started the add-in, where Outlook's objects live, so runs don't overlap there.
    /// </summary>
    private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
    {
      this.uiContext.Post(state => ExecuteRules(false), null);
    }

    /// <summary>
    /// Marks that a timed run is due; the next ExecuteRules call consumes the flag.
    /// </summary>
    private void adxOutlookAppEvents1_NewMail(object sender, System.EventArgs e)
    {
      blnHandleIt = true;
    }

    private void adxRibbonButtonRun_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
    {
      // RefreshRules(false) only recounts the enabled entries and reuses the Rules collection read
      // at startup. The button stays disabled while ExecuteRules(true) runs with progress shown.
      this.adxRibbonButtonRun.Pressed = true;
      System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
      this.RefreshRules(false);
      this.adxRibbonButtonRun.Enabled = false;
      this.ExecuteRules(true);
      System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
      this.adxRibbonButtonRun.Enabled = true;
      this.adxRibbonButtonRun.Pressed = false;
    }

    /// <summary>
    /// Each registry entry is split on the '\a' character: field 1 is the rule name, field 3 a
    /// whitespace-separated list of "EntryID,StoreID" folder pairs, and field 4 the message filter.
    /// For example, "True\aMove\aX\aE1,S1 E2,S2\aUnread Messages" runs every Outlook rule named
    /// "Move" (compared case-insensitively) on folders E1 and E2, and only on unread items.
    /// </summary>
    private void ExecuteRules(bool blnShowProgress)
    {
      // A timer call (blnShowProgress false) returns unless new mail has arrived, while a manual
      // call always proceeds. Both clear the flag, so only mail arriving after this point triggers
      // the next timed run.
      if (!(blnHandleIt || blnShowProgress)) return;
      blnHandleIt = false;
      if (this.myRules == null) return;
      string[] strList = this.f.ReadRegMultiString("Rules");
      if (strList == null) return;
      foreach (string s in strList)
      {
        if (string.IsNullOrEmpty(s)) continue;
        // Only entries that begin with "True" are enabled; RefreshRules applies the same test for
        // its count.
        if (!s.StartsWith("True")) continue;
        string[] sa = s.Split('\a');
        string sRuleName = string.Empty;
        // Requires all five fields, as sa[4] is read further on.
        if (sa.Length > 4)
        {
          try
          {
            sRuleName = sa[1];
          }
          catch { }
        }
        if (string.IsNullOrEmpty(sRuleName)) continue;
        foreach (Microsoft.Office.Interop.Outlook.Rule r in this.myRules)
        {
          if (r == null) continue;
          string sMyRuleName = null;
          try
          {
            sMyRuleName = r.Name;
          }
          catch { }
          if (string.IsNullOrEmpty(sMyRuleName)) continue;
          if (string.Compare(sRuleName, sMyRuleName, true) != 0) continue;

          string[] EntryIDList = null;
          try
          {
            // Split() with no arguments splits on whitespace; doubled spaces yield empty items,
            // which leave ff null and are skipped below.
            EntryIDList = sa[3].Split();
          }
          catch { }
          if (EntryIDList == null) continue;
          if (EntryIDList.Length == 0) continue;
          foreach (string sEntryID in EntryIDList)
          {
            Microsoft.Office.Interop.Outlook.MAPIFolder ff = null;
            if (!string.IsNullOrEmpty(sEntryID))
            {
              string[] asid = null;
              string sEID = null;
              string sSID = null;
              try
              {
                asid = sEntryID.Split(',');
              }
              catch { }
              if (asid != null)
              {
                // A pair must have exactly two parts; anything else leaves sEID or sSID null, and
                // that folder is skipped.
                if (asid.Length == 2)
                {
                  try
                  {
                    sEID = asid[0];
                  }
                  catch { }
                  try
                  {
                    sSID = asid[1];
                  }
                  catch { }
                }
              }
              if (!(string.IsNullOrEmpty(sEID) || string.IsNullOrEmpty(sSID)))
              {
                try
                {
                  ff = this.oNS.GetFolderFromID(sEID, sSID);
                }
                catch { }
              }
            }
            if (ff == null) continue;
            // Any filter text other than the two matched below, including an empty one, runs the
            // rule on all messages.
            Microsoft.Office.Interop.Outlook.OlRuleExecuteOption ruleExecuteOption = Microsoft.Office.Interop.Outlook.OlRuleExecuteOption.olRuleExecuteAll;
            if (string.Compare(sa[4], "Unread Messages", true) == 0)
            {
              ruleExecuteOption = Microsoft.Office.Interop.Outlook.OlRuleExecuteOption.olRuleExecuteOnlyUnreadMessages;
            }
            else if (string.Compare(sa[4], "Read Messages", true) == 0)
            {
              ruleExecuteOption = Microsoft.Office.Interop.Outlook.OlRuleExecuteOption.olRuleExecuteOnlyReadMessages;
            }
            try
            {
              // A failure is reported only on a manual run; a timer run skips that folder
              // silently.
              r.Execute(blnShowProgress, ff, false, ruleExecuteOption);
            }
            catch
            {
              if (blnShowProgress) System.Windows.Forms.MessageBox.Show("Rule '" + sMyRuleName + "' could not run on " + ff.Name + ".", "RunAnyRule");
            }
          }
        }
      }
    }

    private void RefreshRules(bool blnReReadRules)
    {

      System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

      this.adxRibbonButtonRun.Enabled = false;
      // Only startup passes true; later calls reuse the Rules collection fetched then.
      if (blnReReadRules)
      {
        this.myRules = null;
        if (this.st != null)
        {
          this.myRules = this.st.GetRules();
        }
      }
      this.CheckedRulesCount = 0;
      string[] strList = this.f.ReadRegMultiString("Rules");
      if (strList != null)
      {
        foreach (string s in strList)
        {
          if (string.IsNullOrEmpty(s)) continue;
          if (!s.StartsWith("True")) continue;
          this.CheckedRulesCount = this.CheckedRulesCount + 1;
        }
      }
      // With no enabled entries, the Run button stays disabled.
      this.adxRibbonButtonRun.Enabled = (this.CheckedRulesCount > 0);
      System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
    }

    /// <summary>
    /// Recounts after the dialog closes, whatever its result, so that the Run button follows the
    /// list currently in the registry.
    /// </summary>
    private void adxRibbonDialogBoxLauncher1_OnAction(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
    {
      if (this.f == null) return;
      this.f.ShowDialog();
      this.RefreshRules(false);
    }

    /// <summary>
    /// components owns the ribbon controls, the image list and the timer, so disposing it also
    /// stops auto run.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
      this.adxRibbonTabWExpl = new AddinExpress.MSO.ADXRibbonTab(this.components);
      this.adxRibbonGroup2 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
      this.adxRibbonButtonRun = new AddinExpress.MSO.ADXRibbonButton(this.components);
      this.imageList1 = new System.Windows.Forms.ImageList(this.components);
      this.adxRibbonDialogBoxLauncher1 = new AddinExpress.MSO.ADXRibbonDialogBoxLauncher(this.components);
      this.adxOutlookAppEvents1 = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
      // 
      // adxRibbonTabWExpl
      // 
      this.adxRibbonTabWExpl.Controls.Add(this.adxRibbonGroup2);
      this.adxRibbonTabWExpl.Id = "adxRibbonTab_53257ab2c5384ca380383e40ca4eab2a";
      this.adxRibbonTabWExpl.IdMso = "TabMail";
      this.adxRibbonTabWExpl.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      // 
      // adxRibbonGroup2
      // 
      this.adxRibbonGroup2.Caption = "RunAnyRule";
      this.adxRibbonGroup2.Controls.Add(this.adxRibbonButtonRun);
      this.adxRibbonGroup2.Controls.Add(this.adxRibbonDialogBoxLauncher1);
      this.adxRibbonGroup2.Id = "adxRibbonGroup_22b3d9d6e7cc401dbe1705b66dcf5048";
      this.adxRibbonGroup2.Image = 0;
      this.adxRibbonGroup2.ImageList = this.imageList1;
      this.adxRibbonGroup2.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.adxRibbonGroup2.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      this.adxRibbonGroup2.ScreenTip = "Run";
      this.adxRibbonGroup2.SuperTip = "Run presetted rules";
      // 
      // adxRibbonButtonRun
      // 
      this.adxRibbonButtonRun.Caption = "Run";
      this.adxRibbonButtonRun.Enabled = false;
      this.adxRibbonButtonRun.Id = "adxRibbonButton_82963357241e4613b46f16648247d6d6";
      this.adxRibbonButtonRun.Image = 0;
      this.adxRibbonButtonRun.ImageList = this.imageList1;
      this.adxRibbonButtonRun.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.adxRibbonButtonRun.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      this.adxRibbonButtonRun.ScreenTip = "Run presetted rules";
      this.adxRibbonButtonRun.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
      this.adxRibbonButtonRun.SuperTip = "Run presetted rules";
      this.adxRibbonButtonRun.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonButtonRun_OnClick);
      // 
      // imageList1
      // 
      this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
      this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
      this.imageList1.Images.SetKeyName(0, "rules-icon.png");
      this.imageList1.Images.SetKeyName(1, "rules-icon_AutoRun.png");
      // 
      // adxRibbonDialogBoxLauncher1
      // 
      this.adxRibbonDialogBoxLauncher1.Id = "adxRibbonDialogBoxLauncher_67ecedee58aa4bd692ee94c248dd2ff8";
      this.adxRibbonDialogBoxLauncher1.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
      this.adxRibbonDialogBoxLauncher1.ScreenTip = "RunAnyRule settings";
      this.adxRibbonDialogBoxLauncher1.SuperTip = "Manage rules to run";
      this.adxRibbonDialogBoxLauncher1.OnAction += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonDialogBoxLauncher1_OnAction);
      // 
      // adxOutlookAppEvents1
      // 
      this.adxOutlookAppEvents1.NewMail += new System.EventHandler(this.adxOutlookAppEvents1_NewMail);
      // 
      // AddinModule
      // 
      this.AddinName = "RunAnyRule";
      this.Description = "This add-in for Outlook allows you to manually or automatically execute the set " +
          "of rules against any folder";
      this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
      this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
    }
    #endregion
  }
}
