using System.Configuration;

namespace NorteZo
{
    /// <summary>
    /// Reads the program's settings from its config file (NorteZo.exe.config).
    /// </summary>
    internal static class Config
    {
        /// <summary>
        /// The live manifest's address from the setting "ManifestUrl". A missing or empty value
        /// gives "", which means no live list.
        /// </summary>
        public static string ResolveManifestUrl()
        {
            return ConfigurationManager.AppSettings["ManifestUrl"] ?? "";
        }
    }
}
