/*
 * Self-update using Windows-style paths. ApplyUpdate asks DownLoadUpdate for an extracted folder,
 * and DownLoadUpdate first calls CheckForUpdate to fetch JSON from the configured address. When
 * the advertised version is newer than Application.version, the zip is downloaded to a temp file
 * and unpacked into a folder named after that version under the update directory. ApplyUpdate then
 * points shortcuts at the new executable, launches one and quits. An empty path at any stage means
 * nothing is applied.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Compression;
using ShellLink;
using Assets.Core;

public class UpdateManager
{
    /// <summary>
    /// Filled from the response JSON by field name; missing fields stay empty strings.
    /// </summary>
    private class UpdateInformation
    {
        public string LatestVersion = string.Empty;
        public string DownloadUri = string.Empty;
    }

    private async Task<UpdateInformation?> CheckForUpdate()
    {
        using UnityWebRequest request = UnityWebRequest.Get(ConfigManager.Settings.UpdateDownloadUri ?? "");
        await request.SendWebRequest();

        // A failed request returns null, which the caller treats as no update.
        if (request.result == UnityWebRequest.Result.Success)
        {
            var responseJson = request.downloadHandler.text;
            var updateInformation = JsonConvert.DeserializeObject<UpdateInformation>(responseJson);
            return updateInformation;
        }

        return null;
    }

    private async Task<string> DownLoadUpdate()
    {
        UpdateInformation? updateInformation = await CheckForUpdate();

        if (updateInformation != null)
        {
            // Parsing throws on strings that are not dotted numbers. Parts compare numerically, so
            // 1.10.0 counts as newer than 1.9.0.
            Version clientVersion = new Version(Application.version);
            Version latestVersion = new Version(updateInformation.LatestVersion);

            if (updateInformation != null && latestVersion.CompareTo(clientVersion) > 0)
            {
                // Use a named directory for the extraction stuff
                var extractPath = Path.GetFullPath(ConfigManager.Settings.UpdateDirectory) + "\\" + updateInformation.LatestVersion;
                // A folder that already exists for this version is returned as-is, and the
                // download is skipped.
                if (Directory.Exists(extractPath))
                {
                    return extractPath;
                }

                using var request = new UnityWebRequest(updateInformation.DownloadUri, "GET");
                string tempZipPath = Path.GetTempFileName();
                request.downloadHandler = new DownloadHandlerFile(tempZipPath);
                await request.SendWebRequest();
                
                if (request.result == UnityWebRequest.Result.Success)
                {
                    // The third argument overwrites files already present, and the temp zip is
                    // deleted only after extraction.
                    ZipFile.ExtractToDirectory(tempZipPath, extractPath, true);
                    File.Delete(tempZipPath);
                    return extractPath;
                }
                                
                // After a failed download the temp file is removed and an empty string is
                // returned.
                if(File.Exists(tempZipPath))
                {
                    File.Delete(tempZipPath);
                }   

                return string.Empty;
            }
        }

        return string.Empty;
    }

    public async Task ApplyUpdate()
    {
        var extractPath = await this.DownLoadUpdate();
        if (!string.IsNullOrEmpty(extractPath))
        {
            // Create Shortcuts
            var applicationName = Application.productName + ".exe";
            var absoluteApplicationPath = Path.GetFullPath(extractPath + "\\" + applicationName);
            // The shortcut sits in the parent of the version folder, named after the product with
            // a .lnk extension. This file is written every time, and it is the path Restart
            // launches.
            var shortcutPath = Path.GetFullPath((extractPath + "\\..\\" + applicationName).Replace(".exe", ".lnk"));
            Shortcut folderShortcut = Shortcut.CreateShortcut(absoluteApplicationPath);

            // Windows Needs to be smart enough to be able to run these outside of the project root mostly just seems to be windows things.
            // But we have a fall back anyways
            // Check the user's startup folder
            string startupFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Existing startup and desktop shortcuts are overwritten to target the new version;
            // none are created where none existed.
            if (File.Exists(startupFolderPath + "\\Microsoft\\Windows\\Start Menu\\Programs\\Startup\\Skeeball.lnk"))
            {
                folderShortcut.WriteToFile(startupFolderPath + "\\Microsoft\\Windows\\Start Menu\\Programs\\Startup\\Skeeball.lnk");
            }

            // Check the desktop
            startupFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (File.Exists(startupFolderPath + "\\Skeeball.lnk"))
            {
                folderShortcut.WriteToFile(startupFolderPath + "\\Skeeball.lnk");
            }

            // Always update the root file directory
            folderShortcut.WriteToFile(shortcutPath);

            // Restart
            this.Restart(shortcutPath);
        }
    }

    private void Restart(string exePath)
    {
        // Starts the given shortcut path as a new process, then quits this application.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = exePath
            });

        Application.Quit();
    }
}
