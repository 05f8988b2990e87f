/*
 * Keeps a list of file entries, each pairing a key with a path, in a form that custom
 * serialization can save and restore through each class's ISerializable constructor and
 * GetObjectData pair. Entries are looked up by normalized full path and removed by key. Duplicate
 * keys or paths are allowed, and a lookup returns the first match.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Linq;
using System.IO;

namespace SellaNex.Composer.Services.Services.ResourcesLibrary.Utils
{
    [Serializable]
    public class FileToRemove : ISerializable
    {
        public string guid;
        public string path;

        public FileToRemove(string key, string path)
        {
            this.guid = key;
            this.path = path;
        }

        /// <summary>
        /// The "Guid" and "Path" names must match those written in GetObjectData.
        /// </summary>
        public FileToRemove(SerializationInfo info, StreamingContext ctxt)
        {
            guid = (string)info.GetValue("Guid", typeof(string));
            path = (string)info.GetValue("Path", typeof(string));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("Guid", guid);
            info.AddValue("Path", path);
        }
    }

    [Serializable]
    public class ObjectToSerialize : ISerializable
    {
        private List<FileToRemove> filesToRemove;

        public List<FileToRemove> FilesToRemove
        {
            get { return filesToRemove; }
            set { filesToRemove = value; }
        }

        public ObjectToSerialize()
        {
            this.filesToRemove = new List<FileToRemove>();
        }

        /// <summary>
        /// Restores the list stored under "FilesToRemove". Unlike the parameterless constructor, it
        /// does not create a new empty list, so the list is whatever was stored.
        /// </summary>
        public ObjectToSerialize(SerializationInfo info, StreamingContext ctxt)
        {
            this.filesToRemove = (List<FileToRemove>)info.GetValue("FilesToRemove", typeof(List<FileToRemove>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("FilesToRemove", this.filesToRemove);
        }

        /// <summary>
        /// Retrieve an object by its path
        /// </summary>
        /// <param name="strPath">The relative path of the file</param>
        /// <returns></returns>
        public FileToRemove GetByPath(string strPath)
        {
            FileToRemove ftr = null;

            // On an empty list the query is skipped and null is returned without calling
            // Path.GetFullPath.
            if (filesToRemove.Count > 0)
            {
                // Both sides go through Path.GetFullPath, so relative paths resolve against the
                // current directory and "a\..\b.txt" matches "b.txt". The comparison is
                // case-sensitive, and GetFullPath throws on a null or invalid path.
                ftr = filesToRemove.Where(file => Path.GetFullPath(file.path) == Path.GetFullPath(strPath)).FirstOrDefault();
            }

            return ftr;
        }

        /// <summary>
        /// Add a FileToRemove
        /// </summary>
        /// <param name="refFileToRemove"></param>
        public void Add(FileToRemove refFileToRemove)
        {
            filesToRemove.Add(refFileToRemove);
        }

        /// <summary>
        /// Remove the FileToRemove entries with the given key
        /// </summary>
        /// <param name="strKey"></param>
        public void Remove(string strKey)
        {
            // Removes every entry with that key, not only the first. An unknown key leaves the
            // list unchanged.
            filesToRemove.RemoveAll(x => x.guid == strKey);
        }

    }
}
