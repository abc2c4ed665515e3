// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), which can't run here: a small
// in-memory session of stores, folders and rules, with only the members that the add-in calls. Program.cs
// builds it from a mailbox file. Rule.Execute is Outlook's own work and is not rebuilt: it prints one line
// a run and keeps it in Rule.Executed.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
  public enum OlDefaultFolders
  {
    olFolderDeletedItems = 3,
    olFolderOutbox = 4,
    olFolderSentMail = 5,
    olFolderInbox = 6,
    olFolderDrafts = 16,
    olFolderJunk = 23
  }

  public enum OlExchangeStoreType
  {
    olPrimaryExchangeMailbox = 0,
    olExchangeMailbox = 1,
    olNotExchange = 3,
    olAdditionalExchangeMailbox = 4
  }

  public enum OlRuleExecuteOption
  {
    olRuleExecuteAll = 0,
    olRuleExecuteOnlyReadMessages = 1,
    olRuleExecuteOnlyUnreadMessages = 2
  }

  public class _Application
  {
    private readonly NameSpace session;

    public _Application(NameSpace session)
    {
      this.session = session;
    }

    public NameSpace GetNamespace(string Type)
    {
      return this.session;
    }
  }

  public class NameSpace
  {
    public Stores Stores { get; } = new Stores();

    public Store DefaultStore
    {
      get
      {
        return this.Stores[0];
      }
    }

    public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
    {
      return this.DefaultStore.GetDefaultFolder(FolderType);
    }

    public MAPIFolder GetFolderFromID(string EntryIDFolder, string EntryIDStore)
    {
      return this.Stores.Find(s => s.StoreID == EntryIDStore).foldersByID[EntryIDFolder];
    }
  }

  public class Stores : List<Store>
  {
  }

  public class Store
  {
    internal readonly Dictionary<string, MAPIFolder> foldersByID = new Dictionary<string, MAPIFolder>();
    private readonly Dictionary<OlDefaultFolders, MAPIFolder> defaultFolders = new Dictionary<OlDefaultFolders, MAPIFolder>();
    private readonly MAPIFolder rootFolder;
    private readonly Rules rules = new Rules();

    public Store(string name, OlExchangeStoreType type)
    {
      this.StoreID = Uri.EscapeDataString(name);
      this.ExchangeStoreType = type;
      this.rootFolder = new MAPIFolder(this, null, name);
      OlDefaultFolders[] types = { OlDefaultFolders.olFolderInbox, OlDefaultFolders.olFolderDrafts, OlDefaultFolders.olFolderSentMail, OlDefaultFolders.olFolderDeletedItems, OlDefaultFolders.olFolderJunk, OlDefaultFolders.olFolderOutbox };
      string[] names = { "Inbox", "Drafts", "Sent Items", "Deleted Items", "Junk Email", "Outbox" };
      for (int i = 0; i < types.Length; i++)
      {
        this.defaultFolders[types[i]] = this.rootFolder.Add(names[i]);
      }
    }

    public string StoreID { get; }

    public OlExchangeStoreType ExchangeStoreType { get; }

    public MAPIFolder GetRootFolder()
    {
      return this.rootFolder;
    }

    public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
    {
      return this.defaultFolders[FolderType];
    }

    public Rules GetRules()
    {
      return this.rules;
    }
  }

  public class MAPIFolder
  {
    private readonly Store store;

    /// <summary>
    /// The EntryID is the escaped folder names from the store's down, joined by '/': unique in its store,
    /// with no white space and no comma.
    /// </summary>
    public MAPIFolder(Store store, MAPIFolder parent, string name)
    {
      this.store = store;
      this.Name = name;
      this.FolderPath = (parent == null ? @"\\" : parent.FolderPath + @"\") + name;
      this.EntryID = (parent == null ? "" : parent.EntryID + "/") + Uri.EscapeDataString(name);
      store.foldersByID[this.EntryID] = this;
    }

    public string Name { get; }

    public string FolderPath { get; }

    public string EntryID { get; }

    public string StoreID
    {
      get
      {
        return this.store.StoreID;
      }
    }

    public Folders Folders { get; } = new Folders();

    internal MAPIFolder Add(string name)
    {
      MAPIFolder folder = new MAPIFolder(this.store, this, name);
      this.Folders.Add(folder);
      return folder;
    }
  }

  public class Folders : List<MAPIFolder>
  {
  }

  public class Rules : List<Rule>
  {
  }

  public class Rule
  {
    public static readonly List<string> Executed = new List<string>();

    public Rule(string name)
    {
      this.Name = name;
    }

    public string Name { get; }

    private readonly System.Threading.Thread thread = System.Threading.Thread.CurrentThread;

    public void Execute(bool ShowProgress, MAPIFolder Folder, bool IncludeSubfolders, OlRuleExecuteOption RuleExecuteOption)
    {
      // Outlook's objects serve Outlook's own thread only; a call from another thread fails.
      if (System.Threading.Thread.CurrentThread != this.thread) throw new System.Runtime.InteropServices.COMException("Called from another thread", unchecked((int)0x8001010E));
      string line = "Rule '" + this.Name + "' executed on " + Folder.FolderPath + " (" + RuleExecuteOption + ")";
      Rule.Executed.Add(line);
      Console.WriteLine(line);
    }
  }
}
