namespace NorteZo
{
    /// <summary>
    /// What one scan hands to the form: the list, where it came from, an error message ("" when
    /// none) and the number of merged registry entries.
    /// </summary>
    internal sealed class ScanResult
    {
        public Manifest Manifest;
        public bool Live;
        public bool FellBack;
        public string Message = "";
        public int ProgramCount;
    }
}
