/*
 * Implements IFileSystem on Android with plain System.IO calls, opening files through a system
 * chooser and filling the WebView cookie store. GetPath resolves every relative name, so an empty
 * dirPath makes SaveText, LoadText and SaveFile all fall back to the app's files folder. The write
 * methods create the target folder before writing. RenameFile, CopyFile and DeleteFile return
 * false only when the source file is missing, SaveText always returns true, and any other IO error
 * is thrown to the caller. The cookie methods work on CookieManager.Instance and flush it after
 * every change.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using Android.Content;
using Android.Webkit;
using TALRAREL.Mobile.Droid.Utils;
using TALRAREL.Mobile.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(TALRAREL.Mobile.Droid.Services.talrarelFileSystem))]
namespace TALRAREL.Mobile.Droid.Services
{
    /// <summary>
    /// Files of the app: kept in the app's files folder (Context.FilesDir), opened with the viewer app the system picks.
    /// </summary>
    public class talrarelFileSystem : IFileSystem
    {
        #region Folders
        /// <summary>
        /// The app's files folder, ending with a separator.
        /// </summary>
        public string GetApplicationFileDirectory()
        {
            return Android.App.Application.Context.FilesDir.AbsolutePath + Path.DirectorySeparatorChar;
        }

        public string GetExternalDirectoryPath()
        {
            // Passing null as the type asks for the root of the app's own folder on external
            // storage, not a typed subfolder.
            return Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath;
        }

        public string GetBaseUrl()
        {
            // Prefix under which a WebView finds the assets packaged with the app.
            return "file:///android_asset/";
        }

        public IEnumerable<string> GetFileNames(string dirPath, string fileExtension)
        {
            // The pattern is "*" plus the extension, so ".pdf" searches "*.pdf" and an empty
            // extension matches every file; a missing folder gives an empty list instead of
            // throwing.
            return Directory.Exists(dirPath) ? Directory.GetFiles(dirPath, "*" + fileExtension) : new string[0];
        }

        public void DeleteAllFilesInFolder(string folderPath)
        {
            // Only files directly in the folder are deleted; subfolders and their contents stay.
            if (Directory.Exists(folderPath))
                foreach (string file in Directory.GetFiles(folderPath))
                    File.Delete(file);
        }
        #endregion

        #region Files
        string GetPath(string fileName, string dirPath)
        {
            return Path.Combine(string.IsNullOrEmpty(dirPath) ? GetApplicationFileDirectory() : dirPath, fileName);
        }

        public bool SaveText(string fileName, string dirPath, string text)
        {
            string path = GetPath(fileName, dirPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return true;
        }

        public string LoadText(string fileName, string dirPath)
        {
            string path = GetPath(fileName, dirPath);
            // A missing file gives null, not an empty string.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        public bool RenameFile(string oldFile, string newFile)
        {
            if (!File.Exists(oldFile))
                return false;
            // The overwrite flag replaces a file already at newFile instead of throwing.
            File.Move(oldFile, newFile, true);
            return true;
        }

        public bool CopyFile(string fileName, string fromDirPath, string toDirPath)
        {
            string source = Path.Combine(fromDirPath, fileName);
            if (!File.Exists(source))
                return false;
            Directory.CreateDirectory(toDirPath);
            File.Copy(source, Path.Combine(toDirPath, fileName), true);
            return true;
        }

        public bool DeleteFile(string filePath)
        {
            if (!File.Exists(filePath))
                return false;
            File.Delete(filePath);
            return true;
        }

        /// <summary>
        /// Saves the bytes as fileName in dirPath; without dirPath, fileName is either a full path or a name in the app's files folder.
        /// </summary>
        public string SaveFile(byte[] bytes, string fileName, string dirPath = "")
        {
            // A rooted name with no folder is used as is, so "/x/a.pdf" stays "/x/a.pdf", while
            // "a.pdf" becomes the files folder plus "a.pdf".
            string path = string.IsNullOrEmpty(dirPath) && Path.IsPathRooted(fileName) ? fileName : GetPath(fileName, dirPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return path;
        }

        public byte[] ReadAllBytes(string filePath)
        {
            return File.ReadAllBytes(filePath);
        }

        /// <summary>
        /// Opens the file in the app the system picks for its type.
        /// </summary>
        public void OpenFile(string filePath)
        {
            string sMimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(filePath).TrimStart('.').ToLower()) ?? "*/*";
            Intent intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(filePath)), sMimeType);
            // Lets the chosen viewer app read the file behind the URI.
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            talrarelCurrentActivity.Current.Activity.StartActivity(Intent.CreateChooser(intent, "Open with"));
        }
        #endregion

        #region Cookies
        public void SetCookies(string url, CookieCollection cookieCollection, bool removeAllCookieBeforeSet = false)
        {
            CookieManager cookieManager = CookieManager.Instance;
            cookieManager.SetAcceptCookie(true);
            if (removeAllCookieBeforeSet)
                cookieManager.RemoveAllCookie();
            if (!string.IsNullOrEmpty(url) && cookieCollection != null)
                foreach (Cookie cookie in cookieCollection)
                    cookieManager.SetCookie(url, cookie.Name + "=" + cookie.Value);
            // Flush writes the cookie changes to persistent storage.
            cookieManager.Flush();
        }

        public void ClearCookies()
        {
            CookieManager.Instance.RemoveAllCookie();
            CookieManager.Instance.Flush();
        }
        #endregion
    }
}
