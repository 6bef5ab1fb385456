/*
 * Parses "A.B.C" version strings into three integers and compares them part by part, with the
 * first part weighted most. The static checks use this to decide whether the running build
 * (Application.version) falls within a minimum and an optional maximum. A string that is empty,
 * has no dot, does not have exactly three parts or has a non-integer part gives an instance
 * flagged isNull, and the checks treat such a bound as absent. The platform key picks which
 * per-platform text file Get_OnlineVersionText downloads, and the caller passes that text in as
 * the minimum.
 */
using System;
using UnityEngine;

namespace SELTAVEL
{
    public class AppVersion
    {
        private int versionA;
        private int versionB;
        private int versionC;
        /// <summary>
        /// True when the string could not be read. The three numbers then hold zero or whatever
        /// parts did parse, so callers check this flag before comparing.
        /// </summary>
        public bool isNull { get; private set; }

        public AppVersion(string versionString)
        {
            if (string.IsNullOrEmpty(versionString) || !versionString.Contains('.'))
            {
                isNull = true;
                return;
            }

            string[] split = versionString.Split('.');

            if (split.Length != 3)
            {
                Debug.LogError("Invalid version string: " + versionString);
                isNull = true;
                return;
            }

            // The non-short-circuit & makes all three TryParse calls run, so every field is
            // assigned even when an earlier part fails; "1.x.3" gives isNull true.
            isNull =
                !(int.TryParse(split[0], out versionA)
                & int.TryParse(split[1], out versionB)
                & int.TryParse(split[2], out versionC));
        }

        /// <summary>
        /// The first part that differs decides the result, so 2.0.0 counts as newer than 1.9.9, and
        /// equal versions return true.
        /// </summary>
        public bool Get_IsSameOrNewer(AppVersion asVersion)
        {
            if (versionA != asVersion.versionA)
            {
                if (versionA > asVersion.versionA) return true;
                return false;
            }

            if (versionB != asVersion.versionB)
            {
                if (versionB > asVersion.versionB) return true;
                return false;
            }

            if (versionC != asVersion.versionC)
            {
                if (versionC > asVersion.versionC) return true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Mirrors Get_IsSameOrNewer with the comparisons reversed; equal versions also return true
        /// here.
        /// </summary>
        public bool Get_IsSameOrOlder(AppVersion asVersion)
        {
            if (versionA != asVersion.versionA)
            {
                if (versionA < asVersion.versionA) return true;
                return false;
            }

            if (versionB != asVersion.versionB)
            {
                if (versionB < asVersion.versionB) return true;
                return false;
            }

            if (versionC != asVersion.versionC)
            {
                if (versionC < asVersion.versionC) return true;
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            return $"{versionA}.{versionB}.{versionC}";
        }

        /// <summary>
        /// Returns true, allowing the build, when either the minimum or the build version can't be
        /// parsed, for example after a failed download. Otherwise the build must be the same as or
        /// newer than the minimum.
        /// </summary>
        public static bool Get_IsValidVersion(string minimumVersionText)
        {
            AppVersion localAppVersion = new AppVersion(minimumVersionText);
            if (localAppVersion.isNull) return true;
            AppVersion buildAppVersion = new AppVersion(Application.version);
            if (buildAppVersion.isNull) return true;

            return buildAppVersion.Get_IsSameOrNewer(localAppVersion);
        }

        /// <summary>
        /// Unlike the one-argument form, an unreadable build version fails the check, while an
        /// unreadable bound is simply skipped. With minimum "1.0.0", maximum "2.0.0" and build
        /// "2.0.1", the maximum check returns false.
        /// </summary>
        public static bool Get_IsValidVersion(string minimumVersionText, string maximumVersionText)
        {
            AppVersion buildAppVersion = new AppVersion(Application.version);
            if (buildAppVersion.isNull) return false;

            AppVersion minimumVersion = new AppVersion(minimumVersionText);
            if (!minimumVersion.isNull) if (!buildAppVersion.Get_IsSameOrNewer(minimumVersion)) return false;

            AppVersion maximumVersion = new AppVersion(maximumVersionText);
            if (!maximumVersion.isNull) if (!buildAppVersion.Get_IsSameOrOlder(maximumVersion)) return false;

            return true;
        }

        public static string Get_PlatformKey()
        {
            return Get_PlatformKey(Application.platform);
        }
        
        /// <summary>
        /// The editor and the player of the same OS share a key; any other platform logs an error
        /// and returns "unknown".
        /// </summary>
        public static string Get_PlatformKey(RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return "mac";
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    return "windows";
                case RuntimePlatform.IPhonePlayer:
                    return "ios";
                case RuntimePlatform.Android:
                    return "android";
                default:
                    Debug.LogError("Unsupported platform: " + platform);
                    return "unknown";
            }
        }

        public static async Awaitable<string> Get_OnlineVersionText()
        {
            string platformKey = Get_PlatformKey();
            string url = "https://downloads.example/app/LatestVersion/" + platformKey + ".txt";
            Debug.Log("Version check: " + url);
            // The downloaded text is returned as it is, including whatever Do_Download returns on
            // failure.
            string onlineVersionText = await MiriNor.Awaitables.Do_Download(url, 5);
            Debug.Log("Online version: " + onlineVersionText);
            return onlineVersionText;
        }
    }
}
