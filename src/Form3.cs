using System;
using System.Windows.Forms;

namespace RunAnyRule
{
  public class Form3 : System.Windows.Forms.Form
  {
    /// <summary>
    /// The folders of one rule; sText is the rule's name.
    /// </summary>
    internal string sText = string.Empty;
    private System.Collections.Generic.List<string> folderTokens = new System.Collections.Generic.List<string>();

    /// <summary>
    /// sToken is "EntryID,StoreID", as AddinModule parses it.
    /// </summary>
    internal bool FolderIsInList(string sToken)
    {
      return this.folderTokens.Contains(sToken);
    }
  }
}
