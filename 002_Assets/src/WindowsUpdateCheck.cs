/*
 * Checks and applies Windows updates. One path downloads a version text and lets AppVersion judge
 * whether it is valid. Another shows a popup whose confirm action opens the download page and
 * quits the game. A third downloads the installer into persistentDataPath, replacing any earlier
 * copy. It then launches the installer, waits two seconds and quits.
 */
using MiriNor;
using System;
using UnityEngine;

namespace SELTAVEL
{
    public static class WindowsUpdateCheck
    {
        private const string versionUrl = "https://downloads.updates-portal.example/game/WindowsVersion.txt";
        private const string downloadPageUrl = "https://www.updates-portal.example/";

        public static async Awaitable<bool> Do_CheckIsOnValidVersion()
        {
            string result = await Awaitables.Do_Download(versionUrl, 5f);
            return AppVersion.Get_IsValidVersion(result);
        }

        public static void Do_OpenUpdateWindow()
        {
            // The callback runs on confirm: it opens the page, then quits the application.
            Window_Popup.Show(new LocString("Localization_Menu", "[MENU_UPDATE_DOWNLOAD]", downloadPageUrl), () =>
            { 
                Application.OpenURL(downloadPageUrl);
                Application.Quit();
            }, false);
        }

        public static async Awaitable Do_DownloadInstaller()
        {
            byte[] installerBytes = await Awaitables.Do_DownloadBytes("https://downloads.updates-portal.example/game/GameInstaller.exe", 120f);
            string otherFileName = "stablesucces_update_installer.exe";

            string path = $@"{Application.persistentDataPath}/{otherFileName}";

            if (System.IO.File.Exists(path))
                System.IO.File.Delete(path);

            // Creates the target folder if it is missing so that WriteAllBytes has a directory to
            // write into.
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path)))
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));

            System.IO.File.WriteAllBytes(path, installerBytes);

            System.Diagnostics.Process.Start(path); 
            // The short wait lets the started installer process get going before the game exits.
            await Awaitable.WaitForSecondsAsync(2f);
            Application.Quit();
        }
    }
}
