using System;
using System.Windows.Forms;

namespace RunAnyRule
{
  public class Form1 : System.Windows.Forms.Form
  {
    /// <summary>
    /// Settings form, created once at startup; its values are kept under AddinModule.sSubKey.
    /// </summary>
    private Microsoft.Office.Interop.Outlook.NameSpace oNS = null;
    internal System.Windows.Forms.NumericUpDown numericUpDown1;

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

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
      this.SuspendLayout();
      // 
      // numericUpDown1
      // 
      this.numericUpDown1.Location = new System.Drawing.Point(12, 12);
      this.numericUpDown1.Maximum = new decimal(new int[] { 3600, 0, 0, 0 });
      this.numericUpDown1.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
      this.numericUpDown1.Name = "numericUpDown1";
      this.numericUpDown1.Size = new System.Drawing.Size(60, 20);
      this.numericUpDown1.TabIndex = 0;
      this.numericUpDown1.Value = new decimal(new int[] { 10, 0, 0, 0 });
      // 
      // Form1
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(702, 272);
      this.Controls.Add(this.numericUpDown1);
      this.Name = "Form1";
      this.Text = "RunAnyRule - Settings";
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion
  }
}
