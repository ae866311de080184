/*
 * Looks up a FileData entry by its id.
 */
namespace Symeza.Sync.IO {
    internal interface IFileData {
        FileData Get(string id);
    }
}
