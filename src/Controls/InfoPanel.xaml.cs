/*
 * Shows details for the selected tree node or blob by filling a header and subtitle text and
 * making one info section visible. The public Show overloads fill a section's text, from the tree
 * node helper or the blob properties, then call the private Show, which hides all four sections
 * before revealing the chosen one. An account node's subtitle is its base URI, and a container
 * node's subtitle is the container URI looked up through BlobHelper.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Web;
using Pelvoto.AzureUtility.Core;
using Pelvoto.AzureUtility.Core.StorageHelpers;
using Pelvoto.AzureUtility.Core.Storage;

namespace Pelvoto.AzureUtility.Controls
{
    public partial class InfoPanel : UserControl
    {
        public enum InfoPanelType
        {
            Application,
            Account,
            Container,
            Blob
        }

        public InfoPanel()
        {
            InitializeComponent();
        }

        public void Show(TreeViewItemHelper helper)
        {
            // Only Account and Container node types are handled; for any other node type nothing
            // changes, so the section shown before stays visible.
            if (helper.NodeType == TreeViewItemHelper.NodeTypeEnum.Account)
            {
                uiAccountHeader.Text = helper.AccountName;
                uiAccountSub.Text = BlobHelper.Instance.GetBaseUri
                    (Config.Instance.GetAccount(helper.AccountName)).ToString();
                Show(InfoPanelType.Account);
            }
            else if(helper.NodeType == TreeViewItemHelper.NodeTypeEnum.Container)
            {
                uiContainerHeader.Text = helper.Container;
                BlobContainer container = BlobHelper.Instance.GetContainer
                    (Config.Instance.GetAccount(helper.AccountName), helper.Container);
                uiContainerSub.Text = container.ContainerUri.ToString();
                Show(InfoPanelType.Container);
            }
        }

        /// <summary>
        /// The container argument is not read; the header and subtitle come only from the
        /// properties' Name and Uri.
        /// </summary>
        public void Show(BlobContainer container, BlobProperties properties)
        {
            uiBlobHeader.Text = properties.Name;
            uiBlobSub.Text = properties.Uri.ToString();
            Show(InfoPanelType.Blob);
        }

        private void Show(InfoPanelType panelType)
        {
            // Collapsing all four sections first means only the chosen one is visible, whatever
            // was shown before.
            uiAccountInfo.Visibility = Visibility.Collapsed;
            uiApplicationInfo.Visibility = Visibility.Collapsed;
            uiBlobInfo.Visibility = Visibility.Collapsed;
            uiContainerInfo.Visibility = Visibility.Collapsed;

            switch (panelType)
            {
                case InfoPanelType.Account:
                    uiAccountInfo.Visibility = Visibility.Visible;
                    break;
                case InfoPanelType.Application:
                    uiApplicationInfo.Visibility = Visibility.Visible;
                    break;
                case InfoPanelType.Blob:
                    uiBlobInfo.Visibility = Visibility.Visible;
                    break;
                case InfoPanelType.Container:
                    uiContainerInfo.Visibility = Visibility.Visible;
                    break;
                // Any value outside the four named members, such as an integer cast to the enum,
                // falls back to the application section.
                default:
                    uiApplicationInfo.Visibility = Visibility.Visible;
                    break;
            }
        }
    }
}
