/*
 * COM-visible contract for a folder checksum whose three semicolon-separated exclusion lists and
 * child-folder switch are set as properties before Generate, with Reset clearing them back to
 * defaults.
 */
using System.Runtime.InteropServices;

namespace Drarotro.Platform.CoreServices100.Cryptography
{
    [ComVisible(true)]
    [Guid(Guids.IMd5FolderChecksumGenerator)]
    public interface IMd5FolderChecksumGenerator
    {
        [ComVisible(true)]
        string FilesToExclude { get; set; }

        [ComVisible(true)]
        string ExtensionsToExclude { get; set; }

        [ComVisible(true)]
        string FoldersToExclude { get; set; }

        [ComVisible(true)]
        bool IncludeChildFolders { get; set; }

        [ComVisible(true)]
        void Reset();

        [ComVisible(true)]
        string Generate(string folderName);
    }
}
