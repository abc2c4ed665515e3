using System;
using System.Linq;
using System.Windows.Forms;

namespace RunAnyRule
{
  /// <summary>
  /// The folders of one rule; sText is the rule's name. listBoxFolders shows their paths, and
  /// folderTokens holds their "EntryID,StoreID" tokens in the same order.
  /// </summary>
  public class Form3 : System.Windows.Forms.Form
  {
    internal string sText = string.Empty;
    private System.Collections.Generic.List<string> folderTokens = new System.Collections.Generic.List<string>();
    internal System.Windows.Forms.ListBox listBoxFolders;
    internal System.Windows.Forms.Button buttonFolders;
    internal System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.Button buttonCancel;

    /// <summary>
    /// sFolderIDs are the tokens joined by spaces; a folder that can't be found is listed by its token.
    /// </summary>
    public Form3(string sText, string sFolderIDs)
    {
      this.sText = sText;
      InitializeComponent();
      this.Text = "RunAnyRule - Folders in which the rule '" + sText + "' will run";
      foreach (string sToken in sFolderIDs.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
      {
        string sPath = sToken;
        try
        {
          string[] asid = sToken.Split(',');
          sPath = AddinModule.CurrentInstance.oNS.GetFolderFromID(asid[0], asid[1]).FolderPath;
        }
        catch { }
        this.folderTokens.Add(sToken);
        this.listBoxFolders.Items.Add(sPath);
      }
    }

    internal string FolderPaths
    {
      get
      {
        return string.Join("; ", this.listBoxFolders.Items.Cast<string>());
      }
    }

    internal string FolderIDs
    {
      get
      {
        return string.Join(" ", this.folderTokens);
      }
    }

    /// <summary>
    /// sToken is "EntryID,StoreID", as AddinModule parses it.
    /// </summary>
    internal bool FolderIsInList(string sToken)
    {
      return this.folderTokens.Contains(sToken);
    }

    private void buttonFolders_Click(object sender, System.EventArgs e)
    {
      using (Form4 f4 = new Form4(this))
      {
        if (f4.ShowDialog() != DialogResult.OK) return;
        this.TakeFolders(f4.treeView1.Nodes);
      }
    }

    /// <summary>
    /// Each folder loaded in Form4's tree is listed when checked and not when unchecked; folders never
    /// loaded stay as they were.
    /// </summary>
    private void TakeFolders(TreeNodeCollection nodes)
    {
      foreach (TreeNode node in nodes)
      {
        Microsoft.Office.Interop.Outlook.MAPIFolder fld = node.Tag as Microsoft.Office.Interop.Outlook.MAPIFolder;
        if (fld != null)
        {
          string sToken = fld.EntryID + "," + fld.StoreID;
          int i = this.folderTokens.IndexOf(sToken);
          if (node.Checked && i < 0)
          {
            this.folderTokens.Add(sToken);
            this.listBoxFolders.Items.Add(fld.FolderPath);
          }
          else if (!node.Checked && i >= 0)
          {
            this.folderTokens.RemoveAt(i);
            this.listBoxFolders.Items.RemoveAt(i);
          }
        }
        this.TakeFolders(node.Nodes);
      }
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.listBoxFolders = new System.Windows.Forms.ListBox();
      this.buttonFolders = new System.Windows.Forms.Button();
      this.buttonOK = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // listBoxFolders
      // 
      this.listBoxFolders.Location = new System.Drawing.Point(6, 3);
      this.listBoxFolders.Name = "listBoxFolders";
      this.listBoxFolders.Size = new System.Drawing.Size(690, 225);
      this.listBoxFolders.TabIndex = 0;
      // 
      // buttonFolders
      // 
      this.buttonFolders.Location = new System.Drawing.Point(6, 242);
      this.buttonFolders.Name = "buttonFolders";
      this.buttonFolders.Size = new System.Drawing.Size(120, 23);
      this.buttonFolders.TabIndex = 1;
      this.buttonFolders.Text = "Select folders...";
      this.buttonFolders.Click += new System.EventHandler(this.buttonFolders_Click);
      // 
      // buttonOK
      // 
      this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buttonOK.Location = new System.Drawing.Point(602, 242);
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.Size = new System.Drawing.Size(94, 23);
      this.buttonOK.TabIndex = 3;
      this.buttonOK.Text = "OK";
      // 
      // buttonCancel
      // 
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(489, 242);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(94, 23);
      this.buttonCancel.TabIndex = 2;
      this.buttonCancel.Text = "Cancel";
      // 
      // Form3
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(702, 272);
      this.Controls.Add(this.listBoxFolders);
      this.Controls.Add(this.buttonFolders);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "Form3";
      this.ResumeLayout(false);

    }
    #endregion
  }
}
