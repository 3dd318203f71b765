/*
 * Declares obsolete file storage: saving and reading data by filename, deleting files and folders,
 * and cleanup.
 */
namespace ELVIREN.Scrapers.Domain.Services;

[Obsolete("Use cached scraper instead")]
public interface IFileService
{
    void CleanupOldData();
    void DeleteFile(string filename);
    void DeleteFolder(string folder);
    void DeleteFolderWhenEmpty(string folder);
    string? GetData(string filename);
    void SaveData(string filename, string data);
}
