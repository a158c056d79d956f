namespace NorteZo
{
    /// <summary>
    /// One program of the portal's list, with the install state and links the scan fills in.
    /// No string is ever null.
    /// </summary>
    internal sealed class ToolItem
    {
        public string Name = "";
        public string Slug = "";
        public string Category = "";
        public string Version = "";
        public string PageUrl = "";
        public string DownloadUrl = "";
        public bool Installed;
        public string LocalVersion = "";
    }
}
