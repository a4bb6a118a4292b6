// Stand-in for Microsoft.Azure.CloudConfigurationManager (package Microsoft.WindowsAzure.ConfigurationManager,
// not served here): reads a setting from the application config's appSettings.
using System.Configuration;

namespace Microsoft.Azure
{
    public static class CloudConfigurationManager
    {
        public static string GetSetting(string name)
        {
            return ConfigurationManager.AppSettings[name];
        }
    }
}
