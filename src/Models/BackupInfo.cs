/*
 * Pairs a backup target directory with an output format name.
 */
namespace EvroFen.Models
{
    public class BackupInfo
    {
        public string Directory { get; set; }
        public string Format { get; set; }
    }
}
