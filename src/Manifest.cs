using System.Collections.Generic;

namespace NorteZo
{
    /// <summary>
    /// The portal's program list, live or embedded. No string is ever null.
    /// </summary>
    internal sealed class Manifest
    {
        public string ManifestVersion = "";
        public string Domain = "";
        public string Generated = "";
        public List<ToolItem> Tools = new List<ToolItem>();
    }
}
