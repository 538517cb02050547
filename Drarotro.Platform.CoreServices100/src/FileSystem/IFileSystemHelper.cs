/*
 * Declares the COM-visible contract that FileSystemHelper implements, and with
 * ClassInterfaceType.None on that class, COM clients reach only these members.
 * GetAllFoldersInFolder is public on the class but isn't declared here, so only .NET callers can
 * use it.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Drarotro.Platform.CoreServices100.FileSystem
{
    [ComVisible(true)]
    [Guid(Guids.IFileSystem)]
    public interface IFileSystemHelper
    {
        [ComVisible(true)]
        bool FileExists(string fileName);

        [ComVisible(true)]
        bool FolderExists(string folderName);

        [ComVisible(true)]
        string[] GetAllFilesInFolder(string folderName);

        [ComVisible(true)]
        string ExtractFolderFromFileName(string fileName);

        [ComVisible(true)]
        string GetFileExtension(string fileName);

        [ComVisible(true)]
        string ReadHtmlFile(string fileName);

        [ComVisible(true)]
        string ReadTextFileAsHtml(string fileName);

        [ComVisible(true)]
        void WriteFile(string fileName, string contents);

        [ComVisible(true)]
        bool ContainsLockedFiles(string targetDir, List<string> fileNames);

        [ComVisible(true)]
        bool FileLocked(string fileName);

        /// <summary>
        /// The empty default for internalPath makes the returned names relative to folderName
        /// itself.
        /// </summary>
        [ComVisible(true)]
        IEnumerable<string> ExtractInternalFileNames(string folderName, string internalPath = "");
    }
}
