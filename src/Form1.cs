using System;
using System.Windows.Forms;

namespace RunAnyRule
{
  /// <summary>
  /// Settings form, created once at startup; its values are kept under AddinModule.sSubKey. Each row of
  /// the grid is one rule of the default store, its five cells the five fields of an entry of Rules.
  /// </summary>
  public class Form1 : System.Windows.Forms.Form
  {
    private Microsoft.Office.Interop.Outlook.NameSpace oNS = null;
    internal System.Windows.Forms.DataGridView dataGridView1;
    private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnRun;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnRule;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnFolders;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnFolderIDs;
    private System.Windows.Forms.DataGridViewComboBoxColumn ColumnMessages;
    internal System.Windows.Forms.NumericUpDown numericUpDown1;
    internal System.Windows.Forms.CheckBox checkBoxAutoRun;
    internal System.Windows.Forms.Button buttonOK;
    internal System.Windows.Forms.Button buttonCancel;

    public Form1(Microsoft.Office.Interop.Outlook.NameSpace ns)
    {
      this.oNS = ns;
      InitializeComponent();
    }

    /// <summary>
    /// A missing key or value reads as 0.
    /// </summary>
    internal int ReadRegDword(string name)
    {
      return (int)Form1.ReadRegValue(name, 0);
    }

    /// <summary>
    /// A missing key or value reads as null.
    /// </summary>
    internal string[] ReadRegMultiString(string name)
    {
      return Form1.ReadRegValue(name, null) as string[];
    }

    static internal object ReadRegValue(string name, object defaultValue)
    {
      using (Microsoft.Win32.RegistryKey key = AddinModule.rk.OpenSubKey(AddinModule.sSubKey))
      {
        return key == null ? defaultValue : key.GetValue(name, defaultValue);
      }
    }

    private void Form1_VisibleChanged(object sender, System.EventArgs e)
    {
      // Each time the dialog opens it shows what is stored.
      if (!this.Visible) return;
      string[] strList = this.ReadRegMultiString("Rules") ?? new string[0];
      this.dataGridView1.Rows.Clear();
      foreach (Microsoft.Office.Interop.Outlook.Rule r in this.oNS.DefaultStore.GetRules())
      {
        object[] row = new object[] { false, r.Name, "", "", "All Messages" };
        foreach (string s in strList)
        {
          string[] sa = s.Split('\a');
          // An entry is found as AddinModule.ExecuteRules finds it: five fields, the name matched
          // case-insensitively. Any other option reads as All Messages.
          if (sa.Length < 5 || string.Compare(sa[1], r.Name, true) != 0) continue;
          row = new object[] { s.StartsWith("True"), r.Name, sa[2], sa[3], "All Messages" };
          foreach (string sOption in this.ColumnMessages.Items)
          {
            if (string.Compare(sOption, sa[4], true) == 0) row[4] = sOption;
          }
        }
        this.dataGridView1.Rows.Add(row);
      }
      // A missing or out-of-range Frequency falls back to the minimum, as at startup.
      int n = this.ReadRegDword("Frequency");
      this.numericUpDown1.Value = (n < this.numericUpDown1.Minimum || n > this.numericUpDown1.Maximum) ? this.numericUpDown1.Minimum : n;
      this.checkBoxAutoRun.Checked = (this.ReadRegDword("AutoRunEnabled") == 1);
    }

    private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
    {
      if (e.RowIndex < 0 || e.ColumnIndex != this.ColumnFolders.Index) return;
      DataGridViewCellCollection cells = this.dataGridView1.Rows[e.RowIndex].Cells;
      using (Form3 f3 = new Form3((string)cells[1].Value, (string)cells[3].Value))
      {
        if (f3.ShowDialog() != DialogResult.OK) return;
        cells[2].Value = f3.FolderPaths;
        cells[3].Value = f3.FolderIDs;
      }
    }

    private void buttonOK_Click(object sender, System.EventArgs e)
    {
      this.dataGridView1.EndEdit();
      string[] strList = new string[this.dataGridView1.Rows.Count];
      for (int i = 0; i < strList.Length; i++)
      {
        DataGridViewCellCollection cells = this.dataGridView1.Rows[i].Cells;
        strList[i] = string.Join("\a", object.Equals(cells[0].Value, true) ? "True" : "False", cells[1].Value, cells[2].Value, cells[3].Value, cells[4].Value);
      }
      using (Microsoft.Win32.RegistryKey key = AddinModule.rk.CreateSubKey(AddinModule.sSubKey))
      {
        key.SetValue("Rules", strList, Microsoft.Win32.RegistryValueKind.MultiString);
        key.SetValue("Frequency", (int)this.numericUpDown1.Value, Microsoft.Win32.RegistryValueKind.DWord);
        key.SetValue("AutoRunEnabled", this.checkBoxAutoRun.Checked ? 1 : 0, Microsoft.Win32.RegistryValueKind.DWord);
      }
      this.DialogResult = DialogResult.OK;
      this.Close();
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.dataGridView1 = new System.Windows.Forms.DataGridView();
      this.ColumnRun = new System.Windows.Forms.DataGridViewCheckBoxColumn();
      this.ColumnRule = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.ColumnFolders = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.ColumnFolderIDs = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.ColumnMessages = new System.Windows.Forms.DataGridViewComboBoxColumn();
      this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
      this.checkBoxAutoRun = new System.Windows.Forms.CheckBox();
      this.buttonOK = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
      this.SuspendLayout();
      // 
      // dataGridView1
      // 
      this.dataGridView1.AllowUserToAddRows = false;
      this.dataGridView1.AllowUserToDeleteRows = false;
      this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
      this.ColumnRun,
      this.ColumnRule,
      this.ColumnFolders,
      this.ColumnFolderIDs,
      this.ColumnMessages});
      this.dataGridView1.Location = new System.Drawing.Point(6, 3);
      this.dataGridView1.Name = "dataGridView1";
      this.dataGridView1.RowHeadersVisible = false;
      this.dataGridView1.Size = new System.Drawing.Size(690, 233);
      this.dataGridView1.TabIndex = 0;
      this.dataGridView1.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellClick);
      // 
      // ColumnRun
      // 
      this.ColumnRun.HeaderText = "Run";
      this.ColumnRun.Name = "ColumnRun";
      this.ColumnRun.Width = 40;
      // 
      // ColumnRule
      // 
      this.ColumnRule.HeaderText = "Rule";
      this.ColumnRule.Name = "ColumnRule";
      this.ColumnRule.ReadOnly = true;
      this.ColumnRule.Width = 160;
      // 
      // ColumnFolders
      // 
      this.ColumnFolders.HeaderText = "Folders (click to choose)";
      this.ColumnFolders.Name = "ColumnFolders";
      this.ColumnFolders.ReadOnly = true;
      this.ColumnFolders.Width = 340;
      // 
      // ColumnFolderIDs
      // 
      this.ColumnFolderIDs.Name = "ColumnFolderIDs";
      this.ColumnFolderIDs.Visible = false;
      // 
      // ColumnMessages
      // 
      this.ColumnMessages.HeaderText = "Messages";
      this.ColumnMessages.Items.AddRange(new object[] {
      "All Messages",
      "Unread Messages",
      "Read Messages"});
      this.ColumnMessages.Name = "ColumnMessages";
      this.ColumnMessages.Width = 130;
      // 
      // numericUpDown1
      // 
      this.numericUpDown1.Location = new System.Drawing.Point(250, 244);
      this.numericUpDown1.Maximum = new decimal(new int[] { 3600, 0, 0, 0 });
      this.numericUpDown1.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
      this.numericUpDown1.Name = "numericUpDown1";
      this.numericUpDown1.Size = new System.Drawing.Size(60, 20);
      this.numericUpDown1.TabIndex = 2;
      this.numericUpDown1.Value = new decimal(new int[] { 10, 0, 0, 0 });
      // 
      // checkBoxAutoRun
      // 
      this.checkBoxAutoRun.AutoSize = true;
      this.checkBoxAutoRun.Location = new System.Drawing.Point(12, 246);
      this.checkBoxAutoRun.Name = "checkBoxAutoRun";
      this.checkBoxAutoRun.TabIndex = 1;
      this.checkBoxAutoRun.Text = "Auto run after new mail, every (seconds):";
      // 
      // buttonOK
      // 
      this.buttonOK.Location = new System.Drawing.Point(602, 242);
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.Size = new System.Drawing.Size(94, 23);
      this.buttonOK.TabIndex = 4;
      this.buttonOK.Text = "OK";
      this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
      // 
      // buttonCancel
      // 
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(489, 242);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(94, 23);
      this.buttonCancel.TabIndex = 3;
      this.buttonCancel.Text = "Cancel";
      // 
      // Form1
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(702, 272);
      this.Controls.Add(this.dataGridView1);
      this.Controls.Add(this.checkBoxAutoRun);
      this.Controls.Add(this.numericUpDown1);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "Form1";
      this.Text = "RunAnyRule - Rules to run";
      this.VisibleChanged += new System.EventHandler(this.Form1_VisibleChanged);
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }
}
