/*
 * Wraps one account XmlNode and reads each field from that node on every access, so changes to the
 * node show at once. The name comes from the id attribute, while the key and the enabled and local
 * flags come from child elements.
 */
using System;
using System.Xml;

namespace Pelvoto.AzureUtility.Core
{
    public class ConfigAccount
    {
        private XmlNode _node;
        public XmlNode Node {
            get {
                return _node;
            }
        }

        public String AccountName
        {
            get {
                return _node.Attributes["id"].Value;
            }
        }

        public String SharedKey {
            get {
                return _node["sharedkey"].InnerText;
            }        
        }

        public bool Enabled
        {
            get
            {
                // A missing enabled element counts as enabled; any text other than "true", in any
                // letter case, counts as disabled.
                if (_node["enabled"] == null) return true;
                if (_node["enabled"].InnerText.ToLower() == "true") return true;
                return false;

            }
        }

        public bool Local
        {
            get
            {
                bool local = false;
                // Unparsable text or a missing local element gives false.
                if (_node["local"] == null || !bool.TryParse(_node["local"].InnerText, out local))
                {
                    local = false;
                }
                return local;
            }
        }

        /// <summary>
        /// The node comes from CreateAccountNode on a newly made Config, not on Config.Instance.
        /// </summary>
        public ConfigAccount(String accountName, String sharedKey, bool local, bool enabled)
        {
            Config config = new Config();
            _node = config.CreateAccountNode(accountName, sharedKey, local, enabled);
        }

        public ConfigAccount(XmlNode node)
        {
            _node = node;
        }
    }
}
