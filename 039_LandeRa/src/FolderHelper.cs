/*
 * Copies or moves a folder tree file by file, recursing into subfolders and overwriting files of
 * the same name at the destination. Subfolders whose names start with ".svn" are not carried over.
 * A move copies each file and then deletes the source, retrying a refused copy after clearing the
 * Hidden and ReadOnly attributes. It then deletes the whole source folder.
 */
using System;
using System.IO;
using System.Security;

namespace LandeRa
{
    public class FolderHelper
    {
        //Copy directory with Path.combine used
        public static void CopyFolder(string sourceFolder, string destFolder)
        {
            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }

            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);
                File.Copy(file, dest, true);
            }
            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                // The match is on a prefix, so any folder name beginning with ".svn" is skipped
                // along with its contents.
                if (!name.StartsWith(".svn"))
                {
                    string dest = Path.Combine(destFolder, name);
                    CopyFolder(folder, dest);
                }
            }
        }

        public static void MoveFolder(string sourceFolder, string destFolder)
        {
            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }
            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);

                try
                {
                    File.Copy(file, dest, true);
                }
                catch (UnauthorizedAccessException)
                {
                    //get the faile attributes
                    FileAttributes at = File.GetAttributes(file);

                    //deleted hidden and read only      
                    if ((at & FileAttributes.Hidden) == FileAttributes.Hidden)
                        at = at & ~FileAttributes.Hidden;

                    if ((at & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        at = at & ~FileAttributes.ReadOnly;

                    // Attributes are cleared on both the source and the existing destination file
                    // before the retry; a second refusal propagates to the caller.
                    File.SetAttributes(file, at);
                    File.SetAttributes(dest, at);

                    File.Copy(file, dest, true);
                }

                try
                {
                    // A source file that cannot be deleted is left behind, since its copy has
                    // already succeeded.
                    File.Delete(file);
                }
                catch { /* Ignore error */}
            }
            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {                
                string name = Path.GetFileName(folder);
                if (!name.StartsWith(".svn"))
                {
                    string dest = Path.Combine(destFolder, name);
                    MoveFolder(folder, dest);
                }
            }
            try
            {
                // The recursive delete also removes skipped ".svn" folders and leftover files; a
                // failure leaves the source in place without raising an error.
                Directory.Delete(sourceFolder, true);
            }
            catch { /* Ignore error */}
        }
    }    
}
