/*
 * Walks a directory tree and collects FileData entries for the non-hidden files and
 * subdirectories, optionally with a combined hash per directory. GetFilesFromFilesystem creates
 * the list with the watched folder as its root and starts the recursion. When rootId is "ROOTID",
 * files at the top level are skipped, and each subdirectory that passes checkRootDir is also
 * registered as a root path. Every directory's hash is the hash of its file hashes joined with the
 * "d"-prefixed hashes of its subdirectories.
 */
using Symeza.Sync.IO.Exceptions;
using System;
using System.Diagnostics;
using System.IO;

namespace Symeza.Sync.IO
{
    [DebuggerDisplay("Count: {FilesData.Count}")]
    public static class ReplicationDirectory
    {
        public static FileDataList GetFilesFromFilesystem(string rootId, string watchDir, bool computeHash, out string hashCode,Func<System.IO.DirectoryInfo,bool> checkRootDir)
        {
            FileDataList filesList = new FileDataList() { RootDirectory = watchDir };
            // watchDir is passed as both the top folder and the folder to scan, so hashCode
            // receives the top folder's combined hash.
            return GetFilesFromFilesystemRecurse(watchDir, rootId, watchDir, filesList, computeHash, out hashCode, checkRootDir);
        }

        /// <summary>
        /// Rekursive Funktion zur Verzeichnisabfrage 
        /// </summary>
        /// <param name="watchDir">Oberste abzufragende Verzeichnis</param>
        /// <param name="rootId">Die Root ID für den Treeview Zugriff.</param>
        /// <param name="rootDir">Das aktuell zu scannende Verzeichnis</param>
        /// <param name="retFiles">Liste der Dateidaten.</param>
        /// <param name="computeHash">Gibt an, ob der Hash-Code berechnet werden soll.</param>
        /// <param name="hashCodeSum"></param>
        /// <param name="checkRootDir"></param>
        /// <returns>Liste der Dateidaten</returns>
        private static FileDataList GetFilesFromFilesystemRecurse(string watchDir, string rootId, string rootDir, FileDataList retFiles, bool computeHash, out string hashCodeSum, Func<System.IO.DirectoryInfo, bool> checkRootDir)
        {
            var directoryInfo = new DirectoryInfo(rootDir);

            // retFiles is a list
            var directoryData = new FileData(directoryInfo);
            // Only the top folder takes rootId; deeper calls pass an empty rootId, and children
            // take their parent's Id.
            if (directoryData.FullName == watchDir)
                directoryData.Id = rootId;

            string hashCode = string.Empty;
            hashCodeSum = string.Empty;

            // With "ROOTID", files sitting directly in the top folder are not listed.
            if (rootId != "ROOTID")
            {
                foreach (var fileInfo in directoryInfo.GetFiles())
                {
                    try
                    {
                        // No hidden files
                        if ((fileInfo.Attributes & FileAttributes.Hidden) == 0)
                        {
                            if (computeHash)
                            {
                                // With computeHash false, hashCode stays string.Empty, so every
                                // FileData gets an empty hash.
                                hashCode = HashClass.GetHash(fileInfo);
                                hashCodeSum += hashCode; // zusammenrechnen für Verzeichnishash
                            }
                            var f = new FileData(fileInfo, hashCode, directoryData.Id);
                            retFiles.Add(f);
                        }
                    }
                    catch (PathTooLongException e)
                    {
                        // Wraps the error so that it names both the directory and the file that
                        // failed.
                        throw new AccessFullPathException(directoryInfo.FullName, fileInfo.Name, e);
                    }
                }
            } // if != Root
            string dirHash;
            foreach (var subDir in directoryInfo.GetDirectories())
            {
                if ((subDir.Attributes & FileAttributes.Hidden) == 0)
                {
                    // checkRootDir applies only at the "ROOTID" level; recursive calls pass null.
                    if (rootId == "ROOTID")
                    {
                        if (checkRootDir != null)
                        {
                            if (!checkRootDir(subDir))
                                    continue;
                        }
                        retFiles.AddRootPath(subDir.FullName);
                    }
                    try
                    {
                        // All results go into the shared retFiles list, so the return value is not
                        // needed; dirHash receives the subdirectory's combined hash.
                        GetFilesFromFilesystemRecurse(watchDir, "", subDir.FullName, retFiles, computeHash, out dirHash,null);
                    }
                    catch (PathTooLongException e)
                    {
                        throw new AccessFullPathException(directoryInfo.FullName, subDir.Name, e);
                    }
                    if (computeHash && (hashCodeSum != null))
                    {
                        // Example: a subdirectory hash "X" contributes GetHash("dX"), so a
                        // directory hashes differently from a file with the same content hash.
                        dirHash = HashClass.GetHash("d" + dirHash); // "d" = Directory markieren
                        hashCodeSum += dirHash; // zusammenrechnen für Verzeichnishash
                    }
                    var fsub = new FileData(subDir, dirHash, directoryData.Id);
                    // Each subdirectory entry is added after all of its contents, so children come
                    // before their parent directory in the list.
                    retFiles.Add(fsub);
                } // ! hidden
            } // foreach subdir    
            // The concatenated parts are hashed once more, giving a fixed-form hash for this
            // directory.
            if (computeHash)
                hashCodeSum = HashClass.GetHash(hashCodeSum); // zusammenrechnen für Verzeichnishash

            return retFiles;
        }
    }
}
