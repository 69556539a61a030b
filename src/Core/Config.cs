/*
 * Keeps application settings and a list of storage accounts in one XML document, loaded once from
 * per-user, per-domain isolated storage and written back after changes. The shared instance is
 * created lazily. It reads the stored file, or a default document from ResourceManager when that
 * file is empty. Simple settings are child elements of the config root. Accounts are account
 * elements under config/accounts, matched by their id attribute. Most methods that change data
 * call Save, which rewrites the whole file from the in-memory document.
 */
using System.Collections.Generic;

namespace Pelvoto.AzureUtility.Core
{
    internal class Config
{

    private System.Xml.XmlDocument _doc = new System.Xml.XmlDocument();
   
    private string _filename = "Pelvoto.AzureStorage.Config.xml";


    /// <summary>
    /// Created on first read of Instance and reused afterwards; the public constructor can still
    /// build separate objects with their own documents.
    /// </summary>
    private static Config _instance;

    public static Config Instance
    {
        get 
        {
            if (_instance == null)
                _instance = new Config(); 
            return _instance;
        }
    }

    public System.Xml.XmlNode DocumentElement
    {
        get { return _doc.DocumentElement; }
    }

    public string Rootpath
    {
        get { return this.GetSetting("rootpath"); }
        set { this.SaveSetting("rootpath", value); }
    }

    #region SettingsHandler

    /// <summary>
    /// A missing config/name element yields an empty string rather than null, so callers cannot
    /// tell a missing setting from an empty one.
    /// </summary>
    private string GetSetting(string name)
    {
        System.Xml.XmlNode node = _doc.SelectSingleNode("config/" + name);

        if (node != null)
            return node.InnerText;
        else
            return string.Empty;
    }

    /// <summary>
    /// Only an existing config/name element is changed, by swapping its first child for a CDATA
    /// section holding value; when the element is absent nothing is added, yet the file is still
    /// saved.
    /// </summary>
    private void SaveSetting(string name, string value)
    {
        System.Xml.XmlNode node = _doc.SelectSingleNode("config/" + name);
        if (node != null)
        {
            System.Xml.XmlCDataSection cdatanode;
            node.RemoveChild(node.FirstChild); // verwijder oude cdata
            cdatanode = _doc.CreateCDataSection(value);
            node.AppendChild(cdatanode); // insert nieuwe cdata
        }
        this.Save();
    }

    /// <summary>
    /// OpenOrCreate creates an empty file on first run, and the zero length check then loads the
    /// embedded default instead of parsing empty XML; that default is not written to storage until
    /// Save runs.
    /// </summary>
    public Config()
    {
        using (System.IO.IsolatedStorage.IsolatedStorageFile isoStore = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForDomain())
        using (System.IO.StreamReader reader = new System.IO.StreamReader(new System.IO.IsolatedStorage.IsolatedStorageFileStream(_filename, System.IO.FileMode.OpenOrCreate, isoStore)))
        {
            if (reader.BaseStream.Length == 0)
            {
                // config bestand bestaat nog niet
                using (System.IO.Stream defaultConfig = ResourceManager.DefaultConfig)
                    _doc.Load(defaultConfig);
            }
            else
            {
                _doc.Load(reader);
            }
        }
    }

    /// <summary>
    /// FileMode.Create truncates any existing file, so each save replaces the stored file with the
    /// full current OuterXml.
    /// </summary>
    public void Save()
    {
        System.IO.IsolatedStorage.IsolatedStorageFile isoStore = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForDomain();
        System.IO.IsolatedStorage.IsolatedStorageFileStream isoStream;

        // create instance of IsolatedStorageFileStream
        isoStream = new System.IO.IsolatedStorage.IsolatedStorageFileStream(_filename, System.IO.FileMode.Create, isoStore);

        // write output File.
        System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(isoStream);
        streamWriter.Write(_doc.OuterXml);
        streamWriter.Flush();
        streamWriter.Close();
        isoStream.Close();
        isoStore.Close();
    }

    /// <summary>
    /// Only the stored file is removed; this object's document keeps its content and is written
    /// again by the next Save.
    /// </summary>
    public void Delete()
    {
        System.IO.IsolatedStorage.IsolatedStorageFile isoStore = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForDomain();
        isoStore.DeleteFile(_filename);
        isoStore.Close();
    }

    #endregion

    #region AccountHandler

    /// <summary>
    /// Null is matched as an empty id, and ids are compared with exact, case-sensitive equality;
    /// the first match in document order wins. For example, with ids "a" and "b", passing "b"
    /// returns the second account element.
    /// </summary>
    private System.Xml.XmlNode FindAccountNode(string accountName)
    {
        string id = accountName ?? string.Empty;
        System.Xml.XmlNodeList nodes = _doc.SelectNodes("config/accounts/account");
        if (nodes != null)
        {
            foreach (System.Xml.XmlNode node in nodes)
            {
                System.Xml.XmlAttribute idAttribute = node.Attributes != null ? node.Attributes["id"] : null;
                if (idAttribute != null && idAttribute.Value == id)
                    return node;
            }
        }
        return null;
    }

    /// <summary>
    /// Wraps every account element in a ConfigAccount in document order; with no accounts the list
    /// is empty, not null.
    /// </summary>
    public List<ConfigAccount> ListAccounts()
    {
        List<ConfigAccount> accounts = new List<ConfigAccount>();
        System.Xml.XmlNodeList nodes = _doc.SelectNodes("config/accounts/account");

        if (nodes != null && nodes.Count > 0)
        {
            foreach (System.Xml.XmlNode node in nodes)
            {
                accounts.Add(new ConfigAccount(node));
            }
        }
        return accounts;
    }

    /// <summary>
    /// Adds or updates depending on whether an element with this id exists; both branches already
    /// save, so the file is written twice.
    /// </summary>
    public void UpsertAccount(string accountName, string sharedKey, bool local, bool enabled)
    {
        System.Xml.XmlNode node = this.FindAccountNode(accountName);
        if (node == null)
        {
            // account bestaat nog niet
            this.AddAccount(accountName, sharedKey, local, enabled);
        }
        else
        {
            this.UpdateAccount(accountName, sharedKey, local, enabled);
        }
        this.Save();
    }

    /// <summary>
    /// Each value is stored as its own child element, with booleans written by bool.ToString as
    /// "True" or "False".
    /// </summary>
    public void UpdateAccount(string accountName, string sharedKey, bool local, bool enabled)
    {
        System.Xml.XmlNode node = this.FindAccountNode(accountName);

        // sharedKey
        UpdateAccountSetting(node, "sharedkey", sharedKey);
        // local or remote
        UpdateAccountSetting(node, "local", local.ToString());
        // enabled
        UpdateAccountSetting(node, "enabled", enabled.ToString());

        this.Save();
    }

    /// <summary>
    /// A missing setting element is created through the account's own OwnerDocument, so this also
    /// works on nodes not yet in _doc.
    /// </summary>
    private void UpdateAccountSetting(System.Xml.XmlNode account, string setting, string value)
    {
        if (account[setting] == null)
        {
            // setting bestaat nog niet
            System.Xml.XmlNode newSetting = account.OwnerDocument.CreateElement(setting);
            newSetting.AppendChild(account.OwnerDocument.CreateCDataSection(value));
            account.AppendChild(newSetting);
        }
        else
        {
            // setting bestaat wel
            account[setting].InnerText = string.Empty;
            account[setting].AppendChild(_doc.CreateCDataSection(value));
        }
    }

    /// <summary>
    /// Builds the element in a separate XmlDocument, so it has to be imported before it can join
    /// _doc.
    /// </summary>
    public System.Xml.XmlNode CreateAccountNode(string accountName, string sharedKey, bool local, bool enabled)
    {
        System.Xml.XmlDocument newDoc = new System.Xml.XmlDocument();
        System.Xml.XmlNode account = newDoc.CreateElement("account");
        account.Attributes.Append(newDoc.CreateAttribute("id"));
        account.Attributes["id"].Value = accountName;
        newDoc.AppendChild(account);
        this.UpdateAccountSetting(account, "sharedkey", sharedKey);
        this.UpdateAccountSetting(account, "local", local.ToString());
        this.UpdateAccountSetting(account, "enabled", enabled.ToString());

        return newDoc.DocumentElement;
    }

    public void AddAccount(string accountName, string sharedKey, bool local, bool enabled)
    {
        System.Xml.XmlNode accounts = _doc.SelectSingleNode("config/accounts");

        // ImportNode with deep set to true copies the element and its setting children into _doc,
        // because a node owned by another document cannot be appended directly.
        accounts.AppendChild(_doc.ImportNode(this.CreateAccountNode(accountName, sharedKey, local, enabled), true));
        this.Save();
    }

    /// <summary>
    /// When no account matches, nothing is removed and no save happens.
    /// </summary>
    public void DeleteAccount(string accountName)
    {
        System.Xml.XmlNode account = this.FindAccountNode(accountName);
        if (account != null)
        {
            account.ParentNode.RemoveChild(account);
            this.Save();
        }
    }

    /// <summary>
    /// Unknown names, including null when no account has an empty id, return null instead of
    /// throwing.
    /// </summary>
    public ConfigAccount GetAccount(string accountName)
    {
        System.Xml.XmlNode account = this.FindAccountNode(accountName);
        if (account != null)
        {
            return new ConfigAccount(account);
        }
        else
        {
            return null;
        }


    }

    #endregion





}
}
