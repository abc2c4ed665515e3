using System;
using System.Windows.Forms;

namespace RunAnyRule
{
  public class Form2 : System.Windows.Forms.Form
  {
    /// <summary>
    /// SHA-256 digest of a valid registration code, made from random bytes; no code is kept with it.
    /// </summary>
    private const string RegistrationCodeDigest = "9120BA6DF73C3C8F86409180FDD2905A404427D660DE72333A69A499CAF1ED3A";
    private System.Windows.Forms.StatusStrip statusStrip1;
    internal System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelVersion;

    public Form2()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The label ends with " Pro" only when the stored RegistrationCode hashes to the digest.
    /// </summary>
    internal void codecheck()
    {
      string sVersion = "Version " + typeof(Form2).Assembly.GetName().Version.ToString();
      string sCode = Form1.ReadRegValue("RegistrationCode", null) as string;
      if (sCode != null)
      {
        using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
        {
          byte[] digest = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(sCode));
          if (BitConverter.ToString(digest).Replace("-", "") == RegistrationCodeDigest) sVersion += " Pro";
        }
      }
      this.toolStripStatusLabelVersion.Text = sVersion;
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.statusStrip1 = new System.Windows.Forms.StatusStrip();
      this.toolStripStatusLabelVersion = new System.Windows.Forms.ToolStripStatusLabel();
      this.statusStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // statusStrip1
      // 
      this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.toolStripStatusLabelVersion });
      this.statusStrip1.Name = "statusStrip1";
      // 
      // toolStripStatusLabelVersion
      // 
      this.toolStripStatusLabelVersion.Name = "toolStripStatusLabelVersion";
      this.toolStripStatusLabelVersion.Text = "Version";
      // 
      // Form2
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(300, 120);
      this.Controls.Add(this.statusStrip1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "Form2";
      this.Text = "About RunAnyRule";
      this.statusStrip1.ResumeLayout(false);
      this.statusStrip1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }
}
