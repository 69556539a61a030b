using System;

namespace Pelvoto.AzureUtility.Core
{
    /// <summary>
    /// Kept in a tree node's Tag: which account the node belongs to, what kind of node it is, and
    /// for a container node the container's name.
    /// </summary>
    public class TreeViewItemHelper
    {
        public enum NodeTypeEnum
        {
            Account,
            Containers,
            Container
        }

        public String AccountName { get; set; }
        public String Container { get; set; }
        public NodeTypeEnum NodeType { get; set; }
    }
}
