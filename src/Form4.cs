/*
 * Shows a checkbox tree of the folders in each Exchange mailbox store, with each folder
 * pre-checked when the owning Form3 reports its "EntryID,StoreID" key as already listed. Each
 * store's root node has no checkbox and holds the default folders named in FoldersToShow. Deeper
 * subfolders are loaded only when a node is first expanded, with an empty placeholder child
 * supplying the expand glyph until then. Selection is blocked and store roots cannot be checked,
 * so checking folders is the only interaction. OK or Cancel sets the DialogResult before closing.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace RunAnyRule
{
  public class Form4 : System.Windows.Forms.Form
  {
#pragma warning disable IDE1006
    /// <summary>
    /// Mirrors the native TVITEM layout so TVM_SETITEM can be sent directly; with CharSet.Auto, the
    /// struct is marshalled as Unicode to match the Unicode form of the message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    private struct TVITEM
    {
      public int mask;
      public IntPtr hItem;
      public int state;
      public int stateMask;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string lpszText;
      public int cchTextMax;
      public int iImage;
      public int iSelectedImage;
      public int cChildren;
      public IntPtr lParam;
    }
#pragma warning restore IDE1006

    /// <summary>
    /// TVIS_STATEIMAGEMASK covers bits 12 to 15, which hold the state image index, that is, the
    /// checkbox image. TV_FIRST + 63 is the Unicode TVM_SETITEM.
    /// </summary>
    const int TVIF_STATE = 0x8;
    const int TVIS_STATEIMAGEMASK = 0xF000;
    const int TV_FIRST = 0x1100;
    const int TVM_SETITEM = TV_FIRST + 63;
    [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref TVITEM lParam);

    private Microsoft.Office.Interop.Outlook.Stores stores = null;
    internal System.Windows.Forms.TreeView treeView1;
    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.ToolTip toolTip1;
    private System.Windows.Forms.Button buttonCancel;
    /// <summary>
    /// Read only to check that the namespace is usable; without it, the tree is never built.
    /// </summary>
    private Microsoft.Office.Interop.Outlook.MAPIFolder inboxFolder = null;
    /// <summary>
    /// Net count of the user's own check changes, not the total of checked folders: checks set by
    /// code are not counted.
    /// </summary>
    private int nChecked = 0;
    private System.Windows.Forms.Label labelNumberOfCheckedFolders;

    /// <summary>
    /// Default folders listed under each store root, in this order; a store that lacks one of them
    /// simply omits it.
    /// </summary>
    private readonly Microsoft.Office.Interop.Outlook.OlDefaultFolders[] FoldersToShow = new Microsoft.Office.Interop.Outlook.OlDefaultFolders[] {
      Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox,
      Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderDrafts,
      Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderSentMail,
      Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderDeletedItems,
      Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderJunk,
      Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderOutbox
    };

    private Form3 parent_form = null;
    /// <summary>
    /// components holds the tooltip, while the tree and buttons are disposed by the base Form as
    /// child controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The owning Form3 supplies the rule name for the title and the FolderIsInList lookup used to
    /// pre-check nodes.
    /// </summary>
    public Form4(Form3 f3)
    {
      this.parent_form = f3;
      InitializeComponent();
    }

    private void Form4_Load(object sender, System.EventArgs e)
    {
      System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
      // sText of the owning form names the rule in the title.
      this.Text = "RunAnyRule - Select a new folder in which the rule '" + this.parent_form.sText + "' will run";

      this.Refresh_labelNumberOfCheckedFolders(this.nChecked);
      try
      {
        this.inboxFolder = AddinModule.CurrentInstance.oNS.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox);
      }
      catch
      {
      }
      if (this.inboxFolder != null)
      {
        this.ScanMailboxes();
      }

      // Expands the first store so its default folders show; those children are built already, so
      // BeforeExpand has nothing to load at level 0.
      if (this.treeView1.Nodes.Count > 0)
      {
        this.treeView1.Nodes[0].Expand();
      }

      System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
    }

    private void ScanMailboxes()
    {
      try
      {
        this.stores = AddinModule.CurrentInstance.oNS.Stores;
      }
      catch
      {
      }
      if (this.stores == null) return;
      foreach (Microsoft.Office.Interop.Outlook.Store s in this.stores)
      {
        // Stores that are not Exchange mailboxes, including Exchange public folder stores, are
        // skipped.
        if ((s.ExchangeStoreType == Microsoft.Office.Interop.Outlook.OlExchangeStoreType.olPrimaryExchangeMailbox) ||
              (s.ExchangeStoreType == Microsoft.Office.Interop.Outlook.OlExchangeStoreType.olAdditionalExchangeMailbox) ||
              (s.ExchangeStoreType == Microsoft.Office.Interop.Outlook.OlExchangeStoreType.olExchangeMailbox))
        {
          Microsoft.Office.Interop.Outlook.MAPIFolder rootFolder = null;
          try
          {
            rootFolder = s.GetRootFolder();
          }
          catch
          {
          }
          if (rootFolder != null)
          {
            System.Windows.Forms.TreeNode rootNode = new System.Windows.Forms.TreeNode()
            {
              Text = rootFolder.Name,
              Tag = rootFolder
            };
            this.treeView1.Nodes.Add(rootNode);
            rootNode.Nodes.Clear();
            // Called after the node is added to the tree, so it has a native item whose checkbox
            // can be removed.
            this.HideCheckBox(this.treeView1, rootNode);
            this.PopulateTreeViewRoot(s, rootNode);
          }
        }
      }
    }

    // Hides the checkbox for the specified node on a TreeView control.
    private void HideCheckBox(TreeView tvw, TreeNode node)
    {
      // Setting the state image index to 0 removes the checkbox for this item only; with mask
      // TVIF_STATE, the control ignores the other fields.
      TVITEM tvi = new TVITEM();
      tvi.hItem = node.Handle;
      tvi.mask = TVIF_STATE;
      tvi.stateMask = TVIS_STATEIMAGEMASK;
      tvi.state = 0;
      SendMessage(tvw.Handle, TVM_SETITEM, IntPtr.Zero, ref tvi);
    }

    private void PopulateTreeViewRoot(Microsoft.Office.Interop.Outlook.Store s, TreeNode parentNode)
    {
      if (s == null) return;
      foreach (Microsoft.Office.Interop.Outlook.OlDefaultFolders defFolder in this.FoldersToShow)
      {
        Microsoft.Office.Interop.Outlook.MAPIFolder fld = null;
        try
        {
          fld = s.GetDefaultFolder(defFolder);
        }
        catch { }
        if (fld == null) continue;
        if (this.CopyToItself(fld)) continue;
        TreeNode newNode = new TreeNode() { Text = fld.Name, Tag = fld };
        // An empty child with no Tag marks a folder that has subfolders, giving it an expand glyph
        // until PopulateTreeView replaces it.
        if (fld.Folders.Count > 0) newNode.Nodes.Add("");
        // The key uses the same "EntryID,StoreID" pair format that each rule entry stores for its
        // folders.
        newNode.Checked = this.parent_form.FolderIsInList(fld.EntryID + "," + fld.StoreID);
        parentNode.Nodes.Add(newNode);
      }
    }

    private bool CopyToItself(Microsoft.Office.Interop.Outlook.MAPIFolder f)
    {
      return false;
    }

    // Populates the subnodes of the specified parent folder
    private void PopulateTreeView(Microsoft.Office.Interop.Outlook.MAPIFolder f, TreeNode parentNode)
    {
      if (f == null) return;
      // Children loaded by an earlier expand stay, with the user's checks; only the placeholder is replaced.
      if (parentNode.Nodes.Count > 0 && parentNode.Nodes[0].Tag != null) return;
      parentNode.Nodes.Clear();

      Microsoft.Office.Interop.Outlook.Folders childFolders = f.Folders;
      if (childFolders.Count > 0)
      {
        foreach (Microsoft.Office.Interop.Outlook.MAPIFolder childFolder in childFolders)
        {
          if (this.CopyToItself(childFolder)) continue;
          TreeNode newNode = new TreeNode() { Text = childFolder.Name, Tag = childFolder };
          if (childFolder.Folders.Count > 0) newNode.Nodes.Add("");
          newNode.Checked = this.parent_form.FolderIsInList(childFolder.EntryID + "," + childFolder.StoreID);
          parentNode.Nodes.Add(newNode);
        }
      }
    }

    private void treeView1_BeforeExpand(object sender, TreeViewCancelEventArgs e)
    {
      TreeNode parentNode = e.Node;
      // Store roots are filled when they are created, so only folder nodes below them are loaded
      // here.
      if (parentNode.Level > 0)
      {
        Microsoft.Office.Interop.Outlook.MAPIFolder f = parentNode.Tag as Microsoft.Office.Interop.Outlook.MAPIFolder;
        this.PopulateTreeView(f, parentNode);
      }
    }

    private void buttonOK_Click(object sender, System.EventArgs e)
    {
      this.DialogResult = DialogResult.OK;
      this.Close();
    }

    private void buttonCancel_Click(object sender, System.EventArgs e)
    {
      this.DialogResult = DialogResult.Cancel;
      this.Close();
    }

    private void treeView1_BeforeCheck(object sender, TreeViewCancelEventArgs e)
    {
      // Changes made by code arrive with Action Unknown and pass through; a user click on a level
      // 0 node, a store root, is refused with a beep.
      if (e.Action == TreeViewAction.Unknown) return;
      if (e.Node.Level < 1)
      {
        System.Media.SystemSounds.Beep.Play();
        e.Cancel = true;
      }
    }

    private void TreeView1_AfterCheck(object sender, TreeViewEventArgs e)
    {
      // Only user clicks change the count, so checks set by code while filling the tree do not
      // move it.
      if (e.Action == TreeViewAction.Unknown) return;
      if (e.Node.Checked)
      {
        this.nChecked++;
      }
      else
      {
        this.nChecked--;
      }
      this.Refresh_labelNumberOfCheckedFolders(this.nChecked);
    }

    private void Refresh_labelNumberOfCheckedFolders(int n)
    {
      this.labelNumberOfCheckedFolders.Text = "Number of checked folders: " + n.ToString();
    }

    /// <summary>
    /// Cancelling every selection means no node is ever selected, leaving the checkboxes as the
    /// only way to mark folders.
    /// </summary>
    private void TreeView1_BeforeSelect(object sender, TreeViewCancelEventArgs e)
    {
      e.Cancel = true;
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form4));
      this.buttonOK = new System.Windows.Forms.Button();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.buttonCancel = new System.Windows.Forms.Button();
      this.treeView1 = new System.Windows.Forms.TreeView();
      this.labelNumberOfCheckedFolders = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // buttonOK
      // 
      this.buttonOK.Location = new System.Drawing.Point(602, 242);
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.Size = new System.Drawing.Size(94, 23);
      this.buttonOK.TabIndex = 4;
      this.buttonOK.Text = "OK";
      this.buttonOK.UseVisualStyleBackColor = true;
      this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
      // 
      // buttonCancel
      // 
      this.buttonCancel.Location = new System.Drawing.Point(489, 242);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(94, 23);
      this.buttonCancel.TabIndex = 23;
      this.buttonCancel.Text = "Cancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
      // 
      // treeView1
      // 
      this.treeView1.CheckBoxes = true;
      this.treeView1.Cursor = System.Windows.Forms.Cursors.Hand;
      this.treeView1.FullRowSelect = true;
      this.treeView1.Location = new System.Drawing.Point(6, 3);
      this.treeView1.Name = "treeView1";
      this.treeView1.Size = new System.Drawing.Size(690, 233);
      this.treeView1.TabIndex = 24;
      this.treeView1.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeCheck);
      this.treeView1.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.TreeView1_AfterCheck);
      this.treeView1.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeExpand);
      this.treeView1.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.TreeView1_BeforeSelect);
      // 
      // labelNumberOfCheckedFolders
      // 
      this.labelNumberOfCheckedFolders.AutoSize = true;
      this.labelNumberOfCheckedFolders.Location = new System.Drawing.Point(12, 250);
      this.labelNumberOfCheckedFolders.Name = "labelNumberOfCheckedFolders";
      this.labelNumberOfCheckedFolders.Size = new System.Drawing.Size(147, 13);
      this.labelNumberOfCheckedFolders.TabIndex = 25;
      this.labelNumberOfCheckedFolders.Text = "Number of checked folders: 0";
      this.labelNumberOfCheckedFolders.Visible = false;
      // 
      // Form4
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(702, 272);
      this.Controls.Add(this.labelNumberOfCheckedFolders);
      this.Controls.Add(this.treeView1);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonOK);
      this.ForeColor = System.Drawing.SystemColors.ControlText;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "Form4";
      this.Text = "RunAnyRule - Select a new folder";
      this.Load += new System.EventHandler(this.Form4_Load);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }
}
