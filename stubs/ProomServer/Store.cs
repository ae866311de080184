// Part of the stand-in for the remote server (see Program.cs): users, project spaces and items,
// kept in {data}/state.json, file contents in {data}/files/{version id}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Symeza.Proteam.Web.Services.REST;

namespace ProomServer
{
    /// <summary>A refused request: the HTTP status and the Status sent back.</summary>
    class Refusal : Exception
    {
        public Refusal(int httpStatus, StatusCodes code, string message) : base(message)
        {
            HttpStatus = httpStatus;
            Code = code;
        }

        public int HttpStatus { get; }

        public StatusCodes Code { get; }
    }

    class User
    {
        public Guid Id;
        public string LoginName;
        public string Password;
        public string EMailAddress;
    }

    class Space
    {
        public Guid Id;
        public string Name;
        public string Description;
        public bool IsLocked;
        public string ClientName;
        public Guid ClientId;
        /// <summary>The root folder item.</summary>
        public Guid ItemId;
        /// <summary>Login names of the members; empty means every user.</summary>
        public List<string> Members = new List<string>();
    }

    class Item
    {
        public Guid Id;
        public Guid ParentId;
        public Guid SpaceId;
        public bool IsFolder;
        public string Name;
        public long Bytes;
        public DateTime Created;
        public DateTime Modified;
        public int VersionNumber;
        public Guid VersionId;
    }

    /// <summary>The server's data; every public member locks it and every change is saved at once.</summary>
    class Store
    {
        public List<User> Users = new List<User>();
        public List<Space> ProjectSpaces = new List<Space>();
        public List<Item> Items = new List<Item>();

        private string _Folder;

        /// <summary>Loads {folder}/state.json, or starts from the seed file (same shape, no Items) when there is none.</summary>
        public static Store Open(string folder, string seedFile)
        {
            var state = Path.Combine(folder, "state.json");
            var source = File.Exists(state) ? state : seedFile;
            var store = source == null ? new Store() : JsonConvert.DeserializeObject<Store>(File.ReadAllText(source));
            store._Folder = folder;
            Directory.CreateDirectory(Path.Combine(folder, "files"));
            foreach (var user in store.Users.Where(u => u.Id == Guid.Empty))
                user.Id = Guid.NewGuid();
            foreach (var space in store.ProjectSpaces)
            {
                if (space.Id == Guid.Empty)
                    space.Id = Guid.NewGuid();
                if (space.ItemId == Guid.Empty)
                {
                    space.ItemId = Guid.NewGuid();
                    store.Items.Add(new Item { Id = space.ItemId, SpaceId = space.Id, IsFolder = true, Name = space.Name, Created = DateTime.UtcNow, Modified = DateTime.UtcNow });
                }
            }
            store.Save();
            return store;
        }

        public string ContentPath(Guid versionId)
        {
            return Path.Combine(_Folder, "files", versionId.ToString("N"));
        }

        public User Login(string loginName, string password)
        {
            lock (this)
            {
                var user = Users.FirstOrDefault(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
                if (user == null || user.Password != password)
                    throw new Refusal(401, StatusCodes.MissingRights, "Wrong login name or password.");
                return user;
            }
        }

        public User UserById(Guid id)
        {
            lock (this)
                return Users.FirstOrDefault(u => u.Id == id);
        }

        public List<ProjectSpaceInfoWithClient> GetProjectSpaces(User user)
        {
            lock (this)
            {
                return ProjectSpaces.Where(s => IsMember(user, s)).Select(s => new ProjectSpaceInfoWithClient
                {
                    Id = s.Id, Name = s.Name, Description = s.Description, IsLocked = s.IsLocked, ClientName = s.ClientName, ClientId = s.ClientId,
                    ItemId = s.ItemId, Length = Items.Where(i => i.SpaceId == s.Id && !i.IsFolder).Sum(i => i.Bytes)
                }).ToList();
            }
        }

        /// <summary>The space's root folder first, then everything under it.</summary>
        public List<FileSyncItem> GetSyncItems(User user, Guid spaceId)
        {
            lock (this)
            {
                var space = ProjectSpaces.FirstOrDefault(s => s.Id == spaceId);
                if (space == null)
                    throw new Refusal(404, StatusCodes.FolderNotExists, "No such project space.");
                var tree = new List<Item> { Find(user, space.ItemId, StatusCodes.FolderNotExists) };
                for (int i = 0; i < tree.Count; i++)
                    tree.AddRange(Items.Where(x => x.ParentId == tree[i].Id));
                return tree.Select(ToSyncItem).ToList();
            }
        }

        public FileSyncItem GetSyncItem(User user, Guid id)
        {
            lock (this)
                return ToSyncItem(Find(user, id, StatusCodes.FileNotExists));
        }

        public Guid CreateFolder(User user, Guid parentId, string name)
        {
            lock (this)
            {
                var parent = FolderItem(user, parentId);
                CheckName(parent, name, Guid.Empty);
                var now = DateTime.UtcNow;
                var folder = new Item { Id = Guid.NewGuid(), ParentId = parent.Id, SpaceId = parent.SpaceId, IsFolder = true, Name = name, Created = now, Modified = now };
                Items.Add(folder);
                Save();
                return folder.Id;
            }
        }

        /// <summary>Stores the uploaded bytes (already in the file at upload) as a new file or a new version of itemId.</summary>
        public FileUploadInfo CommitUpload(User user, Guid parentId, string name, Guid? itemId, string upload)
        {
            lock (this)
            {
                var now = DateTime.UtcNow;
                Item item;
                if (itemId.HasValue)
                {
                    item = FileItem(user, itemId.Value);
                    File.Delete(ContentPath(item.VersionId));
                }
                else
                {
                    var parent = FolderItem(user, parentId);
                    CheckName(parent, name, Guid.Empty);
                    item = new Item { Id = Guid.NewGuid(), ParentId = parent.Id, SpaceId = parent.SpaceId, Name = name, Created = now };
                    Items.Add(item);
                }
                item.VersionId = Guid.NewGuid();
                item.VersionNumber++;
                item.Modified = now;
                item.Bytes = new FileInfo(upload).Length;
                File.Move(upload, ContentPath(item.VersionId));
                Save();
                return new FileUploadInfo { ItemId = item.Id, VersionId = item.VersionId, UploadId = Guid.NewGuid() };
            }
        }

        /// <summary>The path of the file's current content.</summary>
        public string GetContent(User user, Guid id)
        {
            lock (this)
                return ContentPath(FileItem(user, id).VersionId);
        }

        public void Move(User user, Guid id, Guid parentId, string name)
        {
            lock (this)
            {
                var item = Find(user, id, StatusCodes.FileNotExists);
                if (item.ParentId == Guid.Empty)
                    throw new Refusal(409, StatusCodes.MoveProjectNotAllowed, "A project space cannot be moved or renamed.");
                var parent = FolderItem(user, parentId);
                if (parent.SpaceId != item.SpaceId)
                    throw new Refusal(409, StatusCodes.MoveBetweenProjectRoomsNotAllowed, "Items cannot be moved between project spaces.");
                for (var up = parent; up != null; up = Items.FirstOrDefault(i => i.Id == up.ParentId))
                {
                    if (up.Id == item.Id)
                        throw new Refusal(400, StatusCodes.InvalidName, "A folder cannot be moved into itself.");
                }
                CheckName(parent, name, item.Id);
                item.ParentId = parent.Id;
                item.Name = name;
                item.Modified = DateTime.UtcNow;
                Save();
            }
        }

        public void Delete(User user, Guid id)
        {
            lock (this)
            {
                var item = Find(user, id, StatusCodes.FileNotExists);
                if (item.ParentId == Guid.Empty)
                    throw new Refusal(403, StatusCodes.MissingRights, "A project space cannot be deleted.");
                var gone = new List<Item> { item };
                for (int i = 0; i < gone.Count; i++)
                    gone.AddRange(Items.Where(x => x.ParentId == gone[i].Id));
                foreach (var x in gone.Where(x => !x.IsFolder))
                    File.Delete(ContentPath(x.VersionId));
                Items.RemoveAll(gone.Contains);
                Save();
            }
        }

        private static bool IsMember(User user, Space space)
        {
            return space.Members.Count == 0 || space.Members.Contains(user.LoginName, StringComparer.OrdinalIgnoreCase);
        }

        private Item Find(User user, Guid id, StatusCodes notFound)
        {
            var item = Items.FirstOrDefault(i => i.Id == id);
            if (item == null)
                throw new Refusal(404, notFound, "No such item.");
            if (!IsMember(user, ProjectSpaces.First(s => s.Id == item.SpaceId)))
                throw new Refusal(403, StatusCodes.MissingRights, "Not a member of this project space.");
            return item;
        }

        private Item FolderItem(User user, Guid id)
        {
            var item = Find(user, id, StatusCodes.FolderNotExists);
            if (!item.IsFolder)
                throw new Refusal(404, StatusCodes.FolderNotExists, "No such folder.");
            return item;
        }

        private Item FileItem(User user, Guid id)
        {
            var item = Find(user, id, StatusCodes.FileNotExists);
            if (item.IsFolder)
                throw new Refusal(404, StatusCodes.FileNotExists, "No such file.");
            return item;
        }

        /// <summary>The name must be a single path part not taken by another item in the folder.</summary>
        private void CheckName(Item parent, string name, Guid except)
        {
            if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(new[] { '/', '\\', '\0' }) >= 0 || name == "." || name == "..")
                throw new Refusal(400, StatusCodes.InvalidName, "Invalid name.");
            var taken = Items.FirstOrDefault(i => i.ParentId == parent.Id && i.Id != except && string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
            if (taken != null)
                throw new Refusal(409, taken.IsFolder ? StatusCodes.FolderAlreadyExists : StatusCodes.FileAlreadyExists, "The name is taken.");
        }

        private static FileSyncItem ToSyncItem(Item i)
        {
            bool notRoot = i.ParentId != Guid.Empty;
            return new FileSyncItem
            {
                ItemId = i.Id, ParentId = i.ParentId, IsFolder = i.IsFolder, Name = i.Name, Bytes = i.Bytes, Created = i.Created, Modified = i.Modified,
                CanDelete = notRoot, CanRename = notRoot, CanMove = notRoot, CanCreateFile = true, CanCreateSubFolder = true, CanRead = true,
                VersionNumber = i.VersionNumber, FileVersionId = i.VersionId
            };
        }

        private void Save()
        {
            var path = Path.Combine(_Folder, "state.json");
            File.WriteAllText(path + ".tmp", JsonConvert.SerializeObject(this, Formatting.Indented));
            File.Delete(path);
            File.Move(path + ".tmp", path);
        }
    }
}
