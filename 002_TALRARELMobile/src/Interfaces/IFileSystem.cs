namespace TALRAREL.Mobile.Interfaces;

using System.Collections.Generic;
using System.Net;

/// <summary>
/// Paths are plain strings, and most calls that change files report their outcome as a bool.
/// </summary>
public interface IFileSystem
{
    string GetApplicationFileDirectory();

    bool SaveText(string fileName, string dirPath, string text);

    string LoadText(string fileName, string dirPath);

    bool FileExists(string filePath);

    bool RenameFile(string oldFile, string newFile);

    bool CopyFile(string fileName, string fromDirPath, string toDirPath);

    bool DeleteFile(string filePath);

    /// <summary>
    /// Saves the file.
    /// if dirPath is empty and fileName is full path only then it should save the file
    /// Just provide fileName the directory where phone generates the file
    /// </summary>
    /// <param name="bytes">The bytes.</param>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="dirPath">The dir path.</param>
    string SaveFile(byte[] bytes, string fileName, string dirPath = "");

    void OpenFile(string filePath);
    IEnumerable<string> GetFileNames(string dirPath, string fileExtension);

    string GetExternalDirectoryPath();

    byte[] ReadAllBytes(string filePath);

    string GetBaseUrl();

    /// <summary>
    /// removeAllCookieBeforeSet defaults to false, so clearing existing cookies first only happens
    /// when a caller passes true.
    /// </summary>
    void SetCookies(string url, CookieCollection cookieCollection, bool removeAllCookieBeforeSet = false);

    void ClearCookies();
    void DeleteAllFilesInFolder(string folderPath);
}
