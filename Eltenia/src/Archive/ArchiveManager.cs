/*
 * Unpacks zip, 7z, rar, tar and gzip archives held in the application's isolated storage into a
 * folder there. ExtractArchive picks a format from the file extension and checks it against the
 * file's signature. When the two disagree or the extension is unknown, it probes every format in
 * turn. The chosen extractor streams each non-directory entry into a path that GetEntryOutputPath
 * checks and prepares. Each call resets a shared exception field, and its finally block reads that
 * field for the success flag, deletes the source archive if it is still there and raises
 * DecompressCompleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using SharpCompress.Readers;
using SharpCompress.Readers.GZip;
using SharpCompress.Readers.Rar;
using SharpCompress.Readers.Tar;
using SharpCompress.Common;
using SharpCompress.Archives.Rar;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Archives.Zip;
using SharpCompress.Archives.GZip;
using SharpCompress.Archives;
using SharpCompress.Archives.Tar;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace Eltenia.Archive
{
    /// <summary>
    /// Extracts an archive from isolated storage into a folder there and raises DecompressCompleted
    /// once per ExtractArchive call.
    /// </summary>
    public class ArchiveManager
    {
        /// <summary>
        /// Set by the catch in ExtractArchive and reset to null at the start of each call. The
        /// finally block reads it to build the success flag, so it only describes the most recent
        /// call.
        /// </summary>
        private Exception _exception;

        private bool IsRar(Stream stream)
        {
            // Each probe rewinds first, because an earlier probe or read leaves the position past
            // the header it examined.
            stream.Seek(0, SeekOrigin.Begin);
            // LeaveStreamOpen keeps the shared stream usable for later probes and extraction.
            // LookForHeader lets the check search for the RAR marker beyond the first bytes
            // instead of requiring it at offset 0.
            return RarArchive.IsRarFile(stream, new ReaderOptions { LeaveStreamOpen = true, LookForHeader = true });
        }

        private bool IsSevenZip(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            return SevenZipArchive.IsSevenZipFile(stream);
        }

        private bool IsZip(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            return ZipArchive.IsZipFile(stream, null);

        }

        private bool IsTar(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            return TarArchive.IsTarFile(stream);
        }

        private bool IsGZip(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            return GZipArchive.IsGZipFile(stream);
        }

        public event EventHandler<DecompressCompletedEventArgs> DecompressCompleted;
        /// <summary>
        /// Handlers run synchronously on the thread that called ExtractArchive, before that call
        /// returns. With no subscribers nothing happens.
        /// </summary>
        protected void OnDecompressCompleted(DecompressCompletedEventArgs e)
        {
            if (DecompressCompleted != null)
            {
                DecompressCompleted(this, e);
            }

        }

        /// <summary>
        /// Maps an extension without its dot to a format, ignoring case. Anything else, such as
        /// "tgz" or "unknown", gives ArchiveType.Unknown, which sends ExtractArchive to signature
        /// probing.
        /// </summary>
        private ArchiveType StringToArchiveType(string archiveType)
        {
            archiveType = archiveType.ToLowerInvariant();
            Dictionary<string, ArchiveType> lookup = new Dictionary<string, ArchiveType>
            {
                {"zip", ArchiveType.Zip},
                {"7z", ArchiveType.SevenZip},
                {"rar", ArchiveType.Rar},
                {"gz", ArchiveType.Gzip},
                {"tar", ArchiveType.Tar},
            };
            if (lookup.ContainsKey(archiveType))
            {
                return lookup[archiveType];
            }
            else
            {
                return ArchiveType.Unknown;
            }
        }

        /// <summary>
        /// Confirms by signature that the stream is the format the extension claimed. Unknown
        /// yields false.
        /// </summary>
        private bool IsCorrectArchive(IsolatedStorageFileStream stream, ArchiveType type)
        {
            switch (type)
            {

                case ArchiveType.Zip:
                    return IsZip(stream);
                case ArchiveType.SevenZip:
                    return IsSevenZip(stream);
                case ArchiveType.Rar:
                    return IsRar(stream);

                case ArchiveType.Tar:
                    return IsTar(stream);
                case ArchiveType.Gzip:
                    return IsGZip(stream);
                default:
                    return false;
            }
        }

        private void DecompressStream(IsolatedStorageFile storage, IsolatedStorageFileStream stream, string destinationFolder, ArchiveType type)
        {
            // Rewinds because the signature checks leave the position after the header they read.
            // An Unknown type falls through and writes nothing.
            stream.Seek(0, SeekOrigin.Begin);
            switch (type)
            {
                case ArchiveType.Zip:
                    UnZip(storage, stream, destinationFolder);
                    break;
                case ArchiveType.SevenZip:
                    UnSevenZip(storage, stream, destinationFolder);
                    break;
                case ArchiveType.Rar:
                    UnRar(storage, stream, destinationFolder);
                    break;
                case ArchiveType.Tar:
                    UnTar(storage, stream, destinationFolder);
                    break;
                case ArchiveType.Gzip:
                    UnGZip(storage, stream, destinationFolder);
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Detects the format without extracting anything. A missing path throws
        /// FileNotFoundException to the caller instead of being reported through the event, and the
        /// store and stream are disposed before the result is returned.
        /// </summary>
        public ArchiveType GetArchiveType(string filePath)
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!storage.FileExists(filePath))
                    throw new FileNotFoundException("Archive file not found");

                using (var stream = storage.OpenFile(filePath, FileMode.Open))
                {
                    return this.GetArchiveTypeFromStream(stream);
                }
            }
        }

        /// <summary>
        /// Probes in a fixed order and returns the first match, so a stream passing two checks is
        /// reported as the earlier format. Tar is tried last.
        /// </summary>
        private ArchiveType GetArchiveTypeFromStream(IsolatedStorageFileStream fileStream)
        {

            if (IsZip(fileStream))
            {
                return ArchiveType.Zip;
            }
            else if (IsSevenZip(fileStream))
            {
                return ArchiveType.SevenZip;
            }
            else if (IsRar(fileStream))
            {
                return ArchiveType.Rar;
            }
            else if (IsGZip(fileStream))
            {
                return ArchiveType.Gzip;
            }
            else if (IsTar(fileStream))
            {
                return ArchiveType.Tar;
            }
            else
            {
                return ArchiveType.Unknown;
            }
        }

        /// <summary>
        /// Tries to extract archive
        /// </summary>
        /// <param name="filePath">File path in isolated storage</param>
        /// <param name="destinationFolder">Folder path in isolated storage to copy to</param>
        /// <param name="cleanup">if yes creates the folder specified in destination, or deletes the files it holds</param>
        public void ExtractArchive(string filePath, string destinationFolder = "temp", bool cleanup = true)
        {
            try
            {
                _exception = null;

                // Takes the text after the last dot, lower-cased: "data.tar.gz" gives "gz" and
                // "notes" gives "unknown". A dot only in a folder name, as in "in.box/file", gives
                // "box/file", which maps to Unknown and leads to probing.
                string extension = (filePath.IndexOf('.') == -1) ? "unknown" : filePath.Substring(filePath.LastIndexOf('.') + 1).ToLowerInvariant();

                using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // A missing file makes OpenFile throw. The catch handles it, so the event
                    // reports failure and the exception does not reach the caller.
                    using (var stream = storage.OpenFile(filePath, FileMode.Open))
                    {
                        // With cleanup, the files directly in the folder are deleted, and the
                        // folder is created if absent. The existence check below covers cleanup ==
                        // false.
                        if (cleanup)
                            CleanUpFolder(storage, destinationFolder); //Gorgeous cleanup
                        if (!storage.DirectoryExists(destinationFolder))
                            storage.CreateDirectory(destinationFolder);


                        ArchiveType type = StringToArchiveType(extension);

                        // The extension is used only when the file's signature agrees. A mismatch,
                        // such as a zip renamed to .rar, falls to the probing branch.
                        if (type != ArchiveType.Unknown && IsCorrectArchive(stream, type))
                        {
                            DecompressStream(storage, stream, destinationFolder, type);
                        }
                        else
                        {
                            //try out all archive type (if fails, file will be deleted)
                            type = GetArchiveTypeFromStream(stream);
                            // An unrecognised file is deleted without throwing, so the event still
                            // reports success although nothing was extracted.
                            if(type == ArchiveType.Unknown)
                            {
                                stream.Close();
                                storage.DeleteFile(filePath);
                            }
                            else if(IsCorrectArchive(stream,type))
                            {
                                DecompressStream(storage,stream,destinationFolder,type);
                                // The stream is closed first, since an open file cannot be deleted.
                                stream.Close();
                                storage.DeleteFile(filePath);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a blocked entry path, removes the files already written
                // directly in the folder; files in its subfolders stay (see CleanUpFolder).
                _exception = e;
                //some cleanup..
                CleanUpFolder("archivetemp");
                // Like the call before it, this creates the folder when it is missing, so a failed
                // call leaves an "archivetemp" folder and the destination folder in place, each
                // without top-level files.
                CleanUpFolder(destinationFolder);
            }
            finally
            {
                // The flag is read before CleanUpFile, so it reflects only the extraction. If
                // deleting the archive throws here, the event is not raised and that exception
                // propagates.
                var success = (_exception == null);
                // Deletes the archive on every path, including a successful extraction through the
                // extension branch, which does not delete it itself.
                CleanUpFile(filePath); //The gorgeous cleanup ;)
                OnDecompressCompleted(new DecompressCompletedEventArgs(success));
            }
        }

        private void CleanUpFile(string file)
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                CleanUpFile(storage, file);
            }
        }

        /// <summary>
        /// The existence check makes this call harmless after ExtractArchive has already deleted
        /// the file.
        /// </summary>
        private void CleanUpFile(IsolatedStorageFile storage, string file)
        {
            if (storage.FileExists(file))
            {
                storage.DeleteFile(file);
            }
        }

        /// <summary>
        /// Creates a missing folder and returns, so the folder exists after this call. An existing
        /// folder keeps its subfolders and their files.
        /// </summary>
        private void CleanUpFolder(IsolatedStorageFile storage, string folder)
        {
            if (!storage.DirectoryExists(folder))
            {
                storage.CreateDirectory(folder);
                return;
            }
            // The pattern "folder/*" lists every file name in that folder, returned without the
            // folder prefix.
            var files = storage.GetFileNames(folder + "/*");
            foreach (string file in files)
            {
                // The names come back bare, so the folder is joined on again before each delete.
                storage.DeleteFile(Path.Combine(folder, file));
            }
        }

        private void CleanUpFolder(string folder)
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                CleanUpFolder(storage, folder);
            }
        }

        private void UnZip(IsolatedStorageFile storage, Stream stream, string destinationFolder)
        {
            // SharpZipLib's ZipFile reads the archive's central directory through the seekable
            // stream, then opens each entry from there.
            using (var zipFile = new ZipFile(stream))
            {
                foreach (ZipEntry zipEntry in zipFile)
                {
                    // Directory entries are skipped; GetEntryOutputPath creates the subfolder of a
                    // file entry before CreateFile.
                    if (zipEntry.IsFile)
                    {
                        using (var inStream = zipFile.GetInputStream(zipEntry))
                        {
                            using (IsolatedStorageFileStream outputStream = storage.CreateFile(GetEntryOutputPath(storage, destinationFolder, zipEntry.Name)))
                            {
                                    // Copies through an 8096-byte buffer, the same size
                                    // BufferedCopy uses.
                                    StreamUtils.Copy(inStream, outputStream, new byte[8096]);
                            }
                        }
                    }
                }
            }
        }

        private void UnGZip(IsolatedStorageFile storage, IsolatedStorageFileStream stream, string destinationFolder)
        {
            // LeaveStreamOpen leaves the source stream to ExtractArchive's using block, which
            // disposes it after this method returns.
            using (var gzipReader = GZipReader.Open(stream, new ReaderOptions { LeaveStreamOpen = true }))
            {
                // The reader exposes the gzip content as entries. Each non-directory entry is
                // written under the name in its key.
                while (gzipReader.MoveToNextEntry())
                {
                    if (!gzipReader.Entry.IsDirectory)
                    {
                        using (EntryStream entryStream = gzipReader.OpenEntryStream())
                        {
                            using (IsolatedStorageFileStream outStream = storage.CreateFile(GetEntryOutputPath(storage, destinationFolder, gzipReader.Entry.Key)))
                            {
                                BufferedCopy(entryStream, outStream);
                            }
                        }
                    }
                }
            }

        }

        private void UnTar(IsolatedStorageFile storage, IsolatedStorageFileStream stream, string destinationFolder)
        {
            using (var tarReader = TarReader.Open(stream, new ReaderOptions { LeaveStreamOpen = true }))
            {
                // The reader moves forward only, so entries are written in the order they appear
                // in the tar stream.
                while (tarReader.MoveToNextEntry())
                {
                    if (!tarReader.Entry.IsDirectory)
                    {
                        using (EntryStream entryStream = tarReader.OpenEntryStream())
                        {
                            using (IsolatedStorageFileStream outStream = storage.CreateFile(GetEntryOutputPath(storage, destinationFolder, tarReader.Entry.Key)))
                            {
                                BufferedCopy(entryStream, outStream);
                            }
                        }
                    }
                }
            }
        }

        private void UnSevenZip(IsolatedStorageFile storage, IsolatedStorageFileStream stream, string destinationFolder)
        {
            // Directory entries are skipped as in the other formats; their files make the folders.
            using (var archive = SevenZipArchive.Open(stream))
            {
                foreach (var entry in archive.Entries)
                {
                    if (entry.IsDirectory)
                        continue;
                    using (Stream entryStream = entry.OpenEntryStream())
                    {
                        using (IsolatedStorageFileStream outStream = storage.CreateFile(GetEntryOutputPath(storage, destinationFolder, entry.Key)))
                        {
                            BufferedCopy(entryStream, outStream);
                        }
                    }
                }
            }
        }

        private void UnRar(IsolatedStorageFile storage, IsolatedStorageFileStream stream, string destinationFolder)
        {
            // LeaveStreamOpen leaves disposal of the source stream to ExtractArchive, as in UnGZip
            // and UnTar.
            using (var rarReader = RarReader.Open(stream, new ReaderOptions { LeaveStreamOpen = true }))
            {
                while (rarReader.MoveToNextEntry())
                {
                    if (!rarReader.Entry.IsDirectory)
                    {
                        // The path is checked and its folder made before CreateFile, so a blocked
                        // name throws before any file is created for it.
                        string outputPath = GetEntryOutputPath(storage, destinationFolder, rarReader.Entry.Key);
                        using (IsolatedStorageFileStream outStream = storage.CreateFile(outputPath))
                        {
                            // WriteEntryTo decompresses the current entry straight into the output
                            // stream, so no separate entry stream or buffer is needed.
                            rarReader.WriteEntryTo(outStream);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Rejects entry paths that could escape the destination: any colon (drive or device form)
        /// or any ".." segment. Leading slashes are stripped first so "/a/b" becomes "a/b" under
        /// the folder. The entry's folder is created, so a file inside a subfolder can be written.
        /// </summary>
        private string GetEntryOutputPath(IsolatedStorageFile storage, string destinationFolder, string entryPath)
        {
            // Trimming comes first, so "/docs/a.txt" with folder "temp" combines to a path under
            // temp. Path.Combine would otherwise return the rooted "/docs/a.txt" unchanged.
            string relativePath = entryPath.TrimStart('/', '\\');
            if (relativePath.IndexOf(':') != -1)
                throw new IOException("Archive entry path is outside the destination folder: " + entryPath);
            // Only a segment exactly equal to ".." is refused. "a/../../x" throws, while "a..b" or
            // "..." pass.
            foreach (string segment in relativePath.Split('/', '\\'))
            {
                if (segment == "..")
                    throw new IOException("Archive entry path is outside the destination folder: " + entryPath);
            }
            string outputPath = Path.Combine(destinationFolder, relativePath);
            // For a top-level entry "a.txt" the directory is the destination folder itself.
            // Creating an existing directory is allowed, so this runs for every entry.
            storage.CreateDirectory(Path.GetDirectoryName(outputPath));
            return outputPath;
        }

        private void BufferedCopy(Stream source, Stream destination)
        {
            byte[] buffer = new byte[8096];
            int len;
            // Read may return fewer bytes than asked, so each pass writes only len bytes. A return
            // of 0 marks the end of the source.
            while ((len = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, len);
            }

        }

    }
}
