namespace NorteZo
{
    /// <summary>
    /// One installed program as read from an Uninstall key: its display name and version.
    /// </summary>
    internal sealed class ProgramInfo
    {
        public string Name { get; private set; }

        /// <summary>
        /// Settable, so a later hive can fill in a version the first one left empty.
        /// </summary>
        public string Version { get; set; }

        public ProgramInfo(string name, string version)
        {
            Name = name;
            Version = version;
        }
    }
}
