/*
 * Abstract WPF context menu base giving subclasses a shared protected TreeViewItemHelper field.
 */
using System.Windows.Controls;
using Pelvoto.AzureUtility.Core;

namespace Pelvoto.AzureUtility.Controls
{
    abstract class BaseContextMenu : ContextMenu
    {
        protected TreeViewItemHelper _helper;

        protected BaseContextMenu()
        {
        }
    }
}
