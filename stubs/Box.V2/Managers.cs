// Stands in for Box.V2.Managers of the Box.V2 SDK: file, folder and user calls, done on the local
// folder of BoxStore once the session is checked. Errors are BoxExceptions with the status the
// service gives (401 no valid session, 404 no such item, 409 name in use).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Box.V2.Auth;
using Box.V2.Models;

namespace Box.V2.Managers
{
    public class BoxFilesManager
    {
        readonly AuthRepository _auth;

        public BoxFilesManager(AuthRepository auth)
        {
            _auth = auth;
        }

        internal static BoxFile FileItem(string id)
        {
            var path = BoxStore.PathOf(id);
            return new BoxFile { Id = id, Name = Path.GetFileName(path), Size = new FileInfo(path).Length };
        }

        static string ExistingFile(string id)
        {
            var path = BoxStore.PathOf(id);
            if (!File.Exists(path))
                throw BoxStore.Error(HttpStatusCode.NotFound, "not_found: file " + id);
            return path;
        }

        public Task<Stream> DownloadStreamAsync(string id)
        {
            return Task.Run(() =>
            {
                _auth.CheckSession();
                return (Stream)new MemoryStream(File.ReadAllBytes(ExistingFile(id)));
            });
        }

        public Task<BoxFile> UploadAsync(BoxFileRequest fileRequest, Stream stream)
        {
            return Task.Run(() =>
            {
                _auth.CheckSession();
                if (!Directory.Exists(BoxStore.PathOf(fileRequest.Parent.Id)))
                    throw BoxStore.Error(HttpStatusCode.NotFound, "not_found: folder " + fileRequest.Parent.Id);
                var id = BoxStore.IdOf(fileRequest.Parent.Id, fileRequest.Name);
                var path = BoxStore.PathOf(id);
                if (File.Exists(path) || Directory.Exists(path))
                    throw BoxStore.Error(HttpStatusCode.Conflict, "item_name_in_use: " + fileRequest.Name);
                using (var target = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
                    stream.CopyTo(target);
                return FileItem(id);
            });
        }

        /// <summary>
        /// fileName is ignored in this stub, so the stored file keeps its name; the SDK sends it
        /// with the new version, and Box can rename the file with it.
        /// </summary>
        public Task<BoxFile> UploadNewVersionAsync(string fileName, string fileId, Stream stream)
        {
            return Task.Run(() =>
            {
                _auth.CheckSession();
                using (var target = new FileStream(ExistingFile(fileId), FileMode.Truncate, FileAccess.Write))
                    stream.CopyTo(target);
                return FileItem(fileId);
            });
        }

        public Task<bool> DeleteAsync(string id)
        {
            return Task.Run(() =>
            {
                _auth.CheckSession();
                File.Delete(ExistingFile(id));
                return true;
            });
        }

        /// <summary>
        /// sharedLinkRequest is ignored in this stub, and the download link is a file URI of the
        /// local copy, unlike the SDK, which sends the requested access level and gets back a link
        /// on Box.
        /// </summary>
        public Task<BoxFile> CreateSharedLinkAsync(string id, BoxSharedLinkRequest sharedLinkRequest)
        {
            return Task.Run(() =>
            {
                _auth.CheckSession();
                var uri = new Uri(ExistingFile(id)).AbsoluteUri;
                var file = FileItem(id);
                file.SharedLink = new BoxSharedLink { DownloadUrl = uri };
                return file;
            });
        }
    }

    public class BoxFoldersManager
    {
        readonly AuthRepository _auth;

        public BoxFoldersManager(AuthRepository auth)
        {
            _auth = auth;
        }

        static string ExistingFolder(string id)
        {
            var path = BoxStore.PathOf(id);
            if (!Directory.Exists(path))
                throw BoxStore.Error(HttpStatusCode.NotFound, "not_found: folder " + id);
            return path;
        }

        /// <summary>
        /// fields is ignored in this stub, unlike the SDK, which asks Box for only the named fields
        /// of each item.
        /// </summary>
        public Task<BoxCollection<BoxItem>> GetFolderItemsAsync(string id, int limit, int offset = 0, IEnumerable<string> fields = null)
        {
            return Task.Run(() =>
            {
                _auth.CheckSession();
                var path = ExistingFolder(id);
                var items = Directory.GetDirectories(path).OrderBy(d => d)
                    .Select(d => (BoxItem)new BoxFolder { Id = BoxStore.IdOf(id, Path.GetFileName(d)), Name = Path.GetFileName(d) })
                    .Concat(Directory.GetFiles(path).OrderBy(f => f).Select(f => (BoxItem)BoxFilesManager.FileItem(BoxStore.IdOf(id, Path.GetFileName(f)))))
                    .ToList();
                return new BoxCollection<BoxItem> { Entries = items.Skip(offset).Take(limit).ToList() };
            });
        }

        public Task<BoxFolder> CreateAsync(BoxFolderRequest folderRequest)
        {
            return Task.Run(() =>
            {
                _auth.CheckSession();
                var id = BoxStore.IdOf(folderRequest.Parent.Id, folderRequest.Name);
                var path = BoxStore.PathOf(id);
                ExistingFolder(folderRequest.Parent.Id);
                if (File.Exists(path) || Directory.Exists(path))
                    throw BoxStore.Error(HttpStatusCode.Conflict, "item_name_in_use: " + folderRequest.Name);
                Directory.CreateDirectory(path);
                return new BoxFolder { Id = id, Name = folderRequest.Name };
            });
        }

        public Task<bool> DeleteAsync(string id, bool recursive = false)
        {
            return Task.Run(() =>
            {
                _auth.CheckSession();
                if (id == BoxStore.RootId)
                    throw BoxStore.Error(HttpStatusCode.BadRequest, "bad_request: the root folder cannot be deleted");
                var path = ExistingFolder(id);
                if (!recursive && Directory.EnumerateFileSystemEntries(path).Any())
                    throw BoxStore.Error(HttpStatusCode.BadRequest, "folder_not_empty: " + id);
                Directory.Delete(path, recursive);
                return true;
            });
        }
    }

    public class BoxUsersManager
    {
        readonly AuthRepository _auth;

        public BoxUsersManager(AuthRepository auth)
        {
            _auth = auth;
        }

        /// <summary>
        /// Used space is the size of the stored files; the account's space is that plus what the
        /// disk holding them has free.
        /// </summary>
        public Task<BoxUser> GetCurrentUserInformationAsync()
        {
            return Task.Run(() =>
            {
                _auth.CheckSession();
                var root = BoxStore.FilesDirectory;
                long used = new DirectoryInfo(root).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
                long free = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(root))).AvailableFreeSpace;
                return new BoxUser { SpaceUsed = used, SpaceAmount = used + free };
            });
        }
    }
}
