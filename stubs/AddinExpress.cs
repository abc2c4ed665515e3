// Stand-in for the Add-in Express framework (AddinExpress.MSO), which can't run here: the module base class,
// its registration in the Office add-in key, and the ribbon and Outlook event components, with only the
// members that the add-in calls. The stand-in Outlook (Program.cs) raises their events.
using System;
using System.ComponentModel;

namespace AddinExpress.MSO
{
  public delegate void ADXEvents_EventHandler(object sender, EventArgs e);

  public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

  public interface IRibbonControl
  {
  }

  public enum ADXRibbons
  {
    msrOutlookExplorer
  }

  public enum ADXRibbonXControlSize
  {
    Regular,
    Large
  }

  public enum ADXOfficeHostApp
  {
    ohaOutlook
  }

  public class ADXAddinModule : Component
  {
    internal const string AddinsKey = @"Software\Microsoft\Office\Outlook\Addins";

    public ADXAddinModule()
    {
      ADXAddinModule.CurrentInstance = this;
    }

    public static ADXAddinModule CurrentInstance { get; private set; }

    public object HostApplication { get; internal set; }

    public string AddinName { get; set; }

    public string Description { get; set; }

    public ADXOfficeHostApp SupportedApps { get; set; }

    public event ADXEvents_EventHandler AddinStartupComplete;

    public virtual IContainer GetContainer()
    {
      return null;
    }

    public virtual void UninstallControls()
    {
    }

    internal void RaiseAddinStartupComplete()
    {
      this.AddinStartupComplete?.Invoke(this, EventArgs.Empty);
    }

    public static void ADXRegister(Type t)
    {
      using (ADXAddinModule module = (ADXAddinModule)Activator.CreateInstance(t))
      using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(AddinsKey + @"\" + System.Runtime.InteropServices.Marshal.GenerateProgIdForType(t)))
      {
        key.SetValue("LoadBehavior", 3, Microsoft.Win32.RegistryValueKind.DWord);
        key.SetValue("FriendlyName", module.AddinName);
        key.SetValue("Description", module.Description);
        key.SetValue("Path", t.Assembly.Location);
      }
    }

    public static void ADXUnregister(Type t)
    {
      Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(AddinsKey + @"\" + System.Runtime.InteropServices.Marshal.GenerateProgIdForType(t), false);
    }
  }

  /// <summary>
  /// What the ribbon's tab, group, button and dialog launcher share; each joins the container it is created with.
  /// </summary>
  public class ADXRibbonComponent : Component, IRibbonControl
  {
    public ADXRibbonComponent(IContainer container)
    {
      container.Add(this);
    }

    public string Id { get; set; }

    public ADXRibbons Ribbons { get; set; }

    public string Caption { get; set; }

    public string ScreenTip { get; set; }

    public string SuperTip { get; set; }

    public bool Enabled { get; set; } = true;

    public int Image { get; set; }

    public System.Windows.Forms.ImageList ImageList { get; set; }

    public System.Drawing.Color ImageTransparentColor { get; set; }

    public System.Collections.Generic.List<ADXRibbonComponent> Controls { get; } = new System.Collections.Generic.List<ADXRibbonComponent>();

    internal virtual void Raise()
    {
    }
  }

  public class ADXRibbonTab : ADXRibbonComponent
  {
    public ADXRibbonTab(IContainer container) : base(container)
    {
    }

    public string IdMso { get; set; }
  }

  public class ADXRibbonGroup : ADXRibbonComponent
  {
    public ADXRibbonGroup(IContainer container) : base(container)
    {
    }
  }

  public class ADXRibbonButton : ADXRibbonComponent
  {
    public ADXRibbonButton(IContainer container) : base(container)
    {
    }

    public ADXRibbonXControlSize Size { get; set; }

    public bool Pressed { get; set; }

    public event ADXRibbonOnAction_EventHandler OnClick;

    internal override void Raise()
    {
      this.OnClick?.Invoke(this, this, this.Pressed);
    }
  }

  public class ADXRibbonDialogBoxLauncher : ADXRibbonComponent
  {
    public ADXRibbonDialogBoxLauncher(IContainer container) : base(container)
    {
    }

    public event ADXRibbonOnAction_EventHandler OnAction;

    internal override void Raise()
    {
      this.OnAction?.Invoke(this, this, false);
    }
  }

  public class ADXOutlookAppEvents : Component
  {
    public ADXOutlookAppEvents(IContainer container)
    {
      container.Add(this);
    }

    public event EventHandler NewMail;

    internal void RaiseNewMail()
    {
      this.NewMail?.Invoke(this, EventArgs.Empty);
    }
  }
}
