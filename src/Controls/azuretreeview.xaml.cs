/*
 * Shows configured storage accounts and their blob containers as a WPF tree, using an XmlDocument
 * (_doc) as the model that the tree is always rebuilt from. Init fills _doc from Config and
 * BlobHelper and raises LoadComplete without touching the tree. Render replaces every TreeViewItem
 * from _doc and raises RenderComplete; it reads _doc.DocumentElement, so Init must have loaded
 * _doc first. Menu events and BlobHelper events edit _doc through AddContainer, DeleteContainer or
 * RemoveSelectedItem, then rebuild through ReRender, which restores expanded nodes by their
 * generated names. Selecting a node raises the clicked events that match the TreeViewItemHelper in
 * its Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Pelvoto.AzureUtility.Core;
using Pelvoto.AzureUtility.Core.StorageHelpers;
using Pelvoto.AzureUtility.Core.Storage;
using System.Xml;
using Microsoft.Win32;
using System.Windows.Threading;

namespace Pelvoto.AzureUtility.Controls
{
    public partial class AzureTreeView : UserControl
    {
        // define the event automatically
        public event NoParameterDelegate LoadComplete;
        public event NoParameterDelegate RenderComplete;
        /// <summary>
        /// These carry the helper from the selected node's Tag. Selecting a Containers or Container
        /// node raises AccountItemClicked first and then its own event.
        /// </summary>
        public event TreeViewItemHelperDelegate AccountItemClicked;
        public event TreeViewItemHelperDelegate ContainersItemClicked;
        public event TreeViewItemHelperDelegate ContainerItemClicked;

        /// <summary>
        /// Raised at the end of Init, once _doc has been rebuilt; the visible tree is unchanged at
        /// that point.
        /// </summary>
        protected virtual void OnLoadComplete()
        {
            // will only be called if we had subscribers in the first place
            if (LoadComplete != null)
            {
                LoadComplete();
            }
        }
        /// <summary>
        /// Raised by Render on the UI thread after the new tree is in place. When Render runs from
        /// ReRender, this fires before the old expanded nodes are reopened, so handlers see only
        /// the Accounts root expanded.
        /// </summary>
        protected virtual void OnRenderComplete()
        {
            if (RenderComplete != null)
            {
                RenderComplete();
            }
        }
        protected virtual void OnAccountItemClicked(TreeViewItemHelper helper)
        {
            if (AccountItemClicked != null)
            {
                AccountItemClicked(helper);
            }
        }
        protected virtual void OnContainersItemClicked(TreeViewItemHelper helper)
        {
            if (ContainersItemClicked != null)
            {
                ContainersItemClicked(helper);
            }
        }
        protected virtual void OnContainerItemClicked(TreeViewItemHelper helper)
        {
            if (ContainerItemClicked != null)
            {
                ContainerItemClicked(helper);
            }
        }

        /// <summary>
        /// Holds root/account elements, each with name, id, sharedkey, local, enabled, valid and
        /// one containers element that holds container elements. Render builds the whole tree from
        /// this document, so any change must be made here, not on TreeViewItems, to survive the
        /// next ReRender.
        /// </summary>
        private XmlDocument _doc = new XmlDocument();

        /// <summary>
        /// There is one shared menu per node kind; Render gives the same menu object to every node
        /// of that kind, and the constructor wires each menu's events once.
        /// </summary>
        private AccountsContextMenu _accountsContextMenu = new AccountsContextMenu();
        private AccountContextMenu _accountContextMenu = new AccountContextMenu();
        private ContainersContextMenu _containersContextMenu = new ContainersContextMenu();
        private ContainerContextMenu _containerContextMenu = new ContainerContextMenu();

        public AzureTreeView()
        {
            InitializeComponent();

            // AccountAdded from either menu reruns Init, which rebuilds _doc from Config and gives
            // every node a new generated name.
            _accountsContextMenu.AccountAdded += new NoParameterDelegate(OnContextMenuAccountAdded);

            _accountContextMenu.AccountRemoved += new NoParameterDelegate(OnAccountContextMenuAccountRemoved);
            _accountContextMenu.AccountAdded += new NoParameterDelegate(OnContextMenuAccountAdded);

            _containersContextMenu.ContainerAdded += new TreeViewItemHelperDelegate(OnContainersContextMenuContainerAdded);

            // Container deletion is observed on the BlobHelper singleton rather than on
            // _containerContextMenu, which has no handler wired here.
            BlobHelper.Instance.ContainerDeleted += new BlobContainerDelegate(OnContainerContextMenuContainerDeleted);

            uiTreeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(uiTreeView_SelectedItemChanged);

            Clear();
        }

        private void OnContextMenuAccountAdded()
        {
            Init();
        }

        public void Clear()
        {
        }

        private void OnAccountContextMenuAccountRemoved()
        {
            RemoveSelectedItem();
        }

        /// <summary>
        /// Returns null when nothing is selected, when the selected node has no Tag (the Accounts
        /// root has none), or when the Tag is not a TreeViewItemHelper.
        /// </summary>
        public TreeViewItemHelper GetSelectedHelper()
        {
            if (uiTreeView.SelectedItem != null)
            {
                TreeViewItem item = uiTreeView.SelectedItem as TreeViewItem;
                if (item.Tag != null)
                {
                    return item.Tag as TreeViewItemHelper;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the container from _doc, rebuilds the tree while keeping expanded nodes, then
        /// selects the account node, whose header is the account name.
        /// </summary>
        private void OnContainerContextMenuContainerDeleted(BlobContainer sender)
        {
            DeleteContainer(sender.AccountName, sender.ContainerName);
            ReRender();
            SelectNode(sender.AccountName, uiTreeView.Items);
        }

        /// <summary>
        /// Each tagged node kind raises AccountItemClicked, so a listener learns the account before
        /// any Containers or Container event. The untagged Accounts root raises nothing.
        /// </summary>
        private void uiTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView t = sender as TreeView;
            if (t.SelectedItem == null)
            {
                return;
            }
            TreeViewItem item = t.SelectedItem as TreeViewItem;
            if (item.Tag != null)
            {

                TreeViewItemHelper helper = item.Tag as TreeViewItemHelper;

                switch (helper.NodeType)
                {
                    case TreeViewItemHelper.NodeTypeEnum.Account:
                        ShowAccountDetails(helper);
                        OnAccountItemClicked(helper);
                        break;
                    case TreeViewItemHelper.NodeTypeEnum.Containers:
                        ShowAccountDetails(helper);
                        OnAccountItemClicked(helper);
                        OnContainersItemClicked(helper);
                        break;
                    case TreeViewItemHelper.NodeTypeEnum.Container:
                        ShowAccountDetails(helper);
                        OnAccountItemClicked(helper);
                        OnContainerItemClicked(helper);
                        break;
                    default:
                        break;
                }
            }
        }

        private void ShowAccountDetails(TreeViewItemHelper helper)
        {
        }

        /// <summary>
        /// The helper's Container holds the new container's name. After the container is added to
        /// _doc and the tree is rebuilt, the node is selected by that header; if an account shares
        /// the header, SelectNode picks the account.
        /// </summary>
        private void OnContainersContextMenuContainerAdded(TreeViewItemHelper sender)
        {
            AddContainer(sender.AccountName, sender.Container);
            ReRender();
            SelectNode(sender.Container, uiTreeView.Items);
        }

        /// <summary>
        /// Matches by header text, depth first, and selects the first match only. An account and a
        /// container with the same header text are ambiguous, and the account, found first, wins.
        /// Returns whether a node was selected, so the search stops at the first match.
        /// </summary>
        private bool SelectNode(String header, ItemCollection items)
        {
            foreach (TreeViewItem node in items)
            {
                if (node.Header.ToString() == header)
                {
                    node.IsSelected = true;
                    return true;
                }
                if (SelectNode(header, node.Items))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the whole model as one XML string from Config.Instance.ListAccounts(), calling
        /// BlobHelper to test each enabled account and to list its containers, then loads it into
        /// _doc. Each account, containers and container element gets a fresh generated name.
        /// </summary>
        public void Init()
        {
            StringBuilder xml = new StringBuilder();
            xml.Append("<root>");
            foreach (ConfigAccount account in Config.Instance.ListAccounts())
            {
                xml.Append("<account>");
                xml.Append("<name><![CDATA[" + GetNewTreeNodeName() + "]]></name>");
                xml.Append("<id><![CDATA[" + account.AccountName + "]]></id>");
                xml.Append("<sharedkey><![CDATA[" + account.SharedKey + "]]></sharedkey>");
                xml.Append("<local><![CDATA[" + account.Local.ToString() + "]]></local>");
                xml.Append("<enabled><![CDATA[" + account.Enabled.ToString() + "]]></enabled>");

                // Test is never called for a disabled account, so valid is true only for an
                // account that is enabled and passes Test.
                bool valid = account.Enabled;
                if (valid) valid = BlobHelper.Instance.Test(account);

                xml.Append("<valid><![CDATA[" + valid.ToString() + "]]></valid>");
                xml.Append("<containers>");
                // The containers element is always written with its own name. For example, an
                // enabled account that fails Test gets valid False and an empty containers
                // element, which still renders as a "Blob Containers" node with no children.
                xml.Append("<name><![CDATA[" + GetNewTreeNodeName() + "]]></name>");
                if (valid)
                {
                    foreach (BlobContainer container in BlobHelper.Instance.ListContainers(account))
                    {
                        xml.Append("<container>");
                        xml.Append("<name><![CDATA[" + GetNewTreeNodeName() + "]]></name>");
                        xml.Append("<id><![CDATA[" + container.ContainerName + "]]></id>");
                        xml.Append("<uri><![CDATA[" + container.ContainerUri + "]]></uri>");
                        xml.Append("<baseuri><![CDATA[" + container.BaseUri + "]]></baseuri>");
                        xml.Append("</container>");
                    }
                }
                xml.Append("</containers>");
                xml.Append("</account>");
            }
            xml.Append("</root>");

            // LoadXml replaces the previous content, so any container edits made since the last
            // Init give way to what BlobHelper lists now.
            _doc.LoadXml(xml.ToString());

            OnLoadComplete();
        }

        /// <summary>
        /// Gives "ui" followed by the 32 hex digits of a new GUID without its dashes. The prefix
        /// makes the name start with a letter, as WPF element names require, and the GUID keeps
        /// each node's name distinct.
        /// </summary>
        private string GetNewTreeNodeName()
        {
            return "ui" + Guid.NewGuid().ToString().Replace("-", "").ToLower();
        }

        /// <summary>
        /// Finds the account's containers element by id and does nothing if the account is not in
        /// _doc. Otherwise it takes the container's uri and baseuri from BlobHelper, builds the
        /// element in a scratch document, and imports it, because a node from another XmlDocument
        /// cannot be appended directly.
        /// </summary>
        public void AddContainer(String accountName, String containerName)
        {
            XmlNode node = _doc.SelectSingleNode("root/account[id='" + accountName + "']/containers");
            if (node != null)
            {
                BlobContainer container = BlobHelper.Instance.GetContainer(Config.Instance.GetAccount(accountName), containerName);
                XmlDocument nodeDoc = new XmlDocument();
                StringBuilder xml = new StringBuilder();
                xml.Append("<container>");
                xml.Append("<name><![CDATA[" + GetNewTreeNodeName() + "]]></name>");
                xml.Append("<id><![CDATA[" + container.ContainerName + "]]></id>");
                xml.Append("<uri><![CDATA[" + container.ContainerUri + "]]></uri>");
                xml.Append("<baseuri><![CDATA[" + container.BaseUri + "]]></baseuri>");
                xml.Append("<expanded><![CDATA[True]]></expanded>");
                xml.Append("</container>");
                nodeDoc.LoadXml(xml.ToString());

                node.AppendChild(_doc.ImportNode(nodeDoc.DocumentElement, true));
            }
        }
        /// <summary>
        /// Removes the first matching container element; an absent account or container leaves _doc
        /// unchanged.
        /// </summary>
        public void DeleteContainer(String accountName, String containerName)
        {
            XmlNode node = _doc.SelectSingleNode("root/account[id='" + accountName + "']/containers/container[id='" + containerName + "']");
            if (node != null)
            {
                node.ParentNode.RemoveChild(node);
            }
        }

        /// <summary>
        /// Discards every TreeViewItem and rebuilds the tree under one expanded "Accounts" root,
        /// giving each node the name stored in _doc so that ReRender can match nodes across builds.
        /// Off the UI thread, Render re-enters itself through Dispatcher.Invoke, which blocks until
        /// the UI thread has run it.
        /// </summary>
        public void Render()
        {
            if (uiTreeView.Dispatcher.CheckAccess())
            {
                uiTreeView.Items.Clear();
                
                TreeViewItem accountsNode = new TreeViewItem();
                accountsNode.Header = "Accounts";
                accountsNode.IsExpanded = true;
                accountsNode.ContextMenu = _accountsContextMenu;

                foreach (XmlNode aNode in _doc.DocumentElement.ChildNodes)
                {
                    // The account is looked up in Config by the id text, and every helper for this
                    // account copies its AccountName from that ConfigAccount.
                    ConfigAccount account = Config.Instance.GetAccount(aNode["id"].InnerText);

                    TreeViewItem nodeAccount = new TreeViewItem();
                    nodeAccount.Name = aNode["name"].InnerText;
                    nodeAccount.Header = aNode["id"].InnerText;
                    AddItemHelper(nodeAccount, account, TreeViewItemHelper.NodeTypeEnum.Account, String.Empty);

                    nodeAccount.ContextMenu = _accountContextMenu;
                    if (aNode["containers"] != null)
                    {
                        TreeViewItem nodeContainers = new TreeViewItem();
                        nodeContainers.Name = aNode["containers"]["name"].InnerText;
                        nodeContainers.Header = "Blob Containers";
                        AddItemHelper(nodeContainers, account, TreeViewItemHelper.NodeTypeEnum.Containers, String.Empty);

                        nodeContainers.ContextMenu = _containersContextMenu;
                        foreach (XmlNode cNode in aNode["containers"].SelectNodes("container"))
                        {
                            TreeViewItem nodeContainer = new TreeViewItem();
                            nodeContainer.Name = cNode["name"].InnerText;
                            nodeContainer.Header = cNode["id"].InnerText;
                            // Only container nodes carry a container name in their helper; account
                            // and Containers nodes get String.Empty.
                            AddItemHelper(nodeContainer, account, TreeViewItemHelper.NodeTypeEnum.Container, cNode["id"].InnerText);
                            nodeContainer.ContextMenu = _containerContextMenu;

                            nodeContainers.Items.Add(nodeContainer);
                        }
                        nodeAccount.Items.Add(nodeContainers);
                    }
                    accountsNode.Items.Add(nodeAccount);
                }
                uiTreeView.Items.Add(accountsNode);
                OnRenderComplete();
            }
            else
            {
                uiTreeView.Dispatcher.Invoke(DispatcherPriority.Normal, (NoParameterDelegate)Render);
            }
        }

        /// <summary>
        /// Saves the names of expanded nodes, rebuilds the tree, then expands the nodes that have
        /// those names. This works because Render reuses the names kept in _doc, which stay the
        /// same until Init regenerates them.
        /// </summary>
        public void ReRender()
        {
            List<String> openNodes = new List<string>();
            FindOpenNodes(uiTreeView.Items, ref openNodes);
            Render();
            OpenNodes(uiTreeView.Items, openNodes);
        }

        /// <summary>
        /// Walks the whole tree depth first, including the children of collapsed nodes, and adds
        /// each expanded node's Name.
        /// </summary>
        private void FindOpenNodes(ItemCollection items, ref List<String> list)
        {
            foreach (TreeViewItem node in items)
            {
                if (node.IsExpanded)
                {
                    list.Add(node.Name);
                }
                FindOpenNodes(node.Items, ref list);
            }
        }

        /// <summary>
        /// For each saved name, walks this level in order. A node with that name is expanded and
        /// ends this level's walk for that name, while each node before it has its subtree searched
        /// for all saved names.
        /// </summary>
        private void OpenNodes(ItemCollection items, List<String> openNodes)
        {
            foreach (String name in openNodes)
            {
                foreach (TreeViewItem node in items)
                {
                    if (node.Name == name)
                    {
                        node.IsExpanded = true;
                        break;
                    }
                    OpenNodes(node.Items, openNodes);
                }
            }
        }

        /// <summary>
        /// Unlike the selection handler, this raises only the event for the clicked node's own
        /// kind.
        /// </summary>
        private void TreeItemClick(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            if (item.Tag != null)
            {
                TreeViewItemHelper helper = item.Tag as TreeViewItemHelper;

                switch (helper.NodeType)
                {
                    case TreeViewItemHelper.NodeTypeEnum.Account:
                        OnAccountItemClicked(helper);
                        break;
                    case TreeViewItemHelper.NodeTypeEnum.Containers:
                        OnContainersItemClicked(helper);
                        break;
                    case TreeViewItemHelper.NodeTypeEnum.Container:
                        OnContainerItemClicked(helper);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// GetSelectedHelper and both click handlers read the helper back from Tag.
        /// </summary>
        private void AddItemHelper(TreeViewItem item, ConfigAccount account, TreeViewItemHelper.NodeTypeEnum nodeType, String container)
        {
            TreeViewItemHelper helper = new TreeViewItemHelper();
            helper.AccountName = account.AccountName;
            helper.NodeType = nodeType;
            helper.Container = container;
            item.Tag = helper;
        }

        /// <summary>
        /// Climbs Parent links until it reaches an item whose parent is the TreeView and returns
        /// that item's header; it returns an empty string if the chain leaves TreeViewItems first.
        /// </summary>
        private string GetAccount(TreeViewItem parent) {
            while (parent != null)
            {
                if (parent.Parent.GetType() == typeof(TreeView))
                {
                    return parent.Header.ToString();
                }
                parent = parent.Parent as TreeViewItem;
            }
            return String.Empty;
        }

        /// <summary>
        /// Removes the selected node's whole account from _doc and builds the tree again, so the
        /// account leaves the tree with all its nodes and a later ReRender can't bring it back.
        /// </summary>
        public void RemoveSelectedItem()
        {
            if (uiTreeView.SelectedItem != null)
            {
                // This works from any tagged node of an account, since every helper carries its
                // account name.
                XmlNode node = _doc.SelectSingleNode("root/account[id='" + GetSelectedHelper().AccountName + "']");
                if (node != null)
                {
                    node.ParentNode.RemoveChild(node);
                }
                ReRender();
            }
        }
    }
}
