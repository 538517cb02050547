/*
 * Computes one checksum for a folder by hashing each of its files, optionally recursing into child
 * folders, and then hashing the concatenation of those results. Generate validates the settings
 * and the folder, splits the three semicolon-separated exclusion strings once, and hands the
 * arrays to ParseChildFiles and ParseChildFolders, which both append Base64 MD5 strings to one
 * shared StringBuilder. ParseChildFolders recurses by building a second instance with the settings
 * copied, so every level uses the same exclusions. The exclusion properties and
 * IncludeChildFolders must be set before Generate, and Reset returns them to the constructor's
 * defaults.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using Drarotro.Platform.CoreServices100.Exceptions;
using Drarotro.Platform.CoreServices100.FileSystem;
using Drarotro.Platform.CoreServices100.Properties;

namespace Drarotro.Platform.CoreServices100.Cryptography
{
    [Guid(Guids.Md5FolderChecksumGenerator)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IMd5FolderChecksumGenerator))]
    [ComVisible(true)]
    public class Md5FolderChecksumGenerator : IMd5FolderChecksumGenerator
    {
        #region Private Fields

        /// <summary>
        /// Off by default, so only the files directly inside the given folder are hashed.
        /// </summary>
        [ComVisible(false)]
        private bool _includeChildFolders;

        /// <summary>
        /// The exclusion fields start as empty strings, which split into a single empty entry that
        /// matches nothing.
        /// </summary>
        [ComVisible(false)]
        private string _filesToExclude = string.Empty;

        [ComVisible(false)]
        private string _extensionsToExclude = string.Empty;

        [ComVisible(false)]
        private string _foldersToExclude = string.Empty;

        #endregion

        /// <summary>
        /// Leaves the same state that Reset restores: no exclusions and no recursion.
        /// </summary>
        public Md5FolderChecksumGenerator()
        {
        }

        #region IMd5FolderChecksumGenerator Members

        [ComVisible(true)]
        public void Reset()
        {
            _filesToExclude = string.Empty;
            _extensionsToExclude = string.Empty;
            _foldersToExclude = string.Empty;
            _includeChildFolders = false;
        }

        [ComVisible(true)]
        public string FilesToExclude
        {
            get { return _filesToExclude; }
            set
            {
                _filesToExclude = value;
            }
        }

        [ComVisible(true)]
        public string ExtensionsToExclude
        {
            get { return _extensionsToExclude; }
            set
            {
                _extensionsToExclude = value;
            }
        }

        [ComVisible(true)]
        public string FoldersToExclude
        {
            get { return _foldersToExclude; }
            set
            {
                _foldersToExclude = value;
            }
        }

        [ComVisible(true)]
        public bool IncludeChildFolders
        {
            get { return _includeChildFolders; }
            set { _includeChildFolders = value; }
        }

        [ComVisible(true)]
        public string Generate(string folderName)
        {
            // The setters accept null, so the checks happen here, and each exception names the
            // property rather than a parameter.
            if (_filesToExclude == null)
            {
                throw new ArgumentNullException("FilesToExclude");
            }
            if (_extensionsToExclude == null)
            {
                throw new ArgumentNullException("ExtensionsToExclude");
            }
            if (_foldersToExclude == null)
            {
                throw new ArgumentNullException("FoldersToExclude");
            }


            var fsHelper = new FileSystemHelper();
            // A missing folder raises CoreServicesException with the formatted resource message
            // before any listing is attempted.
            if (!fsHelper.FolderExists(folderName))
            {
                throw new CoreServicesException(
                    string.Format(CultureInfo.InvariantCulture, Resources.RES_FolderNotFound, folderName));
            }

            // Splitting keeps empty entries, e.g. "a.log;;" gives "a.log" and two empty strings;
            // IgnoreItem skips empty ones, so an empty setting excludes nothing.
            var filesToIgnore = _filesToExclude.Split(new[] { ';' });
            var extensionsToIgnore = _extensionsToExclude.Split(new[] { ';' });
            var foldersToIgnore = _foldersToExclude.Split(new[] { ';' });

            var sb = new StringBuilder();
            // This folder's files are appended before any child folder's checksum, and neither
            // listing is sorted, so the result depends on the order the listings return.
            ParseChildFiles(folderName, sb, filesToIgnore, extensionsToIgnore);
            if (_includeChildFolders)
            {
                ParseChildFolders(folderName, sb, foldersToIgnore);
            }

            var toGenerate = sb.ToString();
            // With two included files the builder holds two 24-character Base64 strings, 48
            // characters in all, which hash to one 24-character result; with nothing included at
            // any level the method returns an empty string instead of a hash.
            if (toGenerate.Length > 0)
            {
                var md5TxtGen = new Md5TextChecksumGenerator();
                return md5TxtGen.Generate(toGenerate);
            }
            return string.Empty;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Appends the checksum of each file directly in folderName, skipping a file when its name
        /// or its extension matches an exclusion entry.
        /// </summary>
        [ComVisible(false)]
        private void ParseChildFiles(string folderName, StringBuilder sb, string[] filesToIgnore,
                                     string[] extensionsToIgnore)
        {
            var fsHelper = new FileSystemHelper();
            var childFiles = fsHelper.GetAllFilesInFolder(folderName);

            if (childFiles.Length > 0)
            {
                var md5 = new Md5FileChecksumGenerator();
                foreach (var childFile in childFiles)
                {
                    // Names are compared as the bare file name with extension, e.g. "notes.txt",
                    // and extensions keep their leading dot, e.g. ".txt", so ExtensionsToExclude
                    // must list ".txt" rather than "txt".
                    if (
                        (IgnoreItem(fsHelper.ExtractFolderFromFileName(childFile), filesToIgnore))
                        || (IgnoreItem(fsHelper.GetFileExtension(childFile), extensionsToIgnore))
                        )
                    {
                        continue;
                    }

                    // A file that can't be opened throws here and ends the whole folder checksum.
                    var checksum = md5.Generate(childFile);
                    sb.Append(checksum);
                }
            }
        }

        [ComVisible(false)]
        private void ParseChildFolders(string folderName, StringBuilder sb, string[] foldersToIgnore)
        {
            var fsHelper = new FileSystemHelper();

            var childFolders = fsHelper.GetAllFoldersInFolder(folderName);
            if (childFolders.Length > 0)
            {
                // The nested instance copies all four settings, including IncludeChildFolders, so
                // recursion continues to every depth and exclusions apply at each level.
                var md5 = new Md5FolderChecksumGenerator {
                    FilesToExclude = _filesToExclude,
                    ExtensionsToExclude = _extensionsToExclude,
                    FoldersToExclude = _foldersToExclude,
                    IncludeChildFolders = _includeChildFolders
                };

                foreach (var child in childFolders)
                {
                    // child is the path as GetAllFoldersInFolder returns it, so a FoldersToExclude
                    // entry must match that whole path, not only the folder's own name.
                    if (IgnoreItem(child, foldersToIgnore))
                    {
                        continue;
                    }
                    // A child folder with no included content returns an empty string and so adds
                    // nothing to the builder.
                    var checksum = md5.Generate(child);
                    sb.Append(checksum);
                }
            }
        }

        /// <summary>
        /// Returns true at the first non-empty entry equal to itemName, ignoring case under the
        /// invariant culture, e.g. "THUMBS.DB" matches "thumbs.db"; an array of only empty entries
        /// gives false.
        /// </summary>
        [ComVisible(false)]
        private static bool IgnoreItem(string itemName, string[] itemsToIgnore)
        {
            var result = false;
            foreach (var itemToIgnore in itemsToIgnore)
            {
                if ((itemToIgnore.Length > 0) && (string.Compare(itemToIgnore, itemName,
                                                                 true, CultureInfo.InvariantCulture) == 0))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        #endregion
    }
}
