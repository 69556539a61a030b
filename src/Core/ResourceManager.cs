/*
 * Opens the embedded Config.xml default configuration from the executing assembly's manifest
 * resources under the Resources namespace prefix.
 */
using System.IO;
using System.Reflection;

namespace Pelvoto.AzureUtility.Core
{
    class ResourceManager
    {
        public static Stream DefaultConfig
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(_namespace + "Config.xml"); }
        }

        private static string _namespace = "Pelvoto.AzureUtility.Resources.";
    }
}
