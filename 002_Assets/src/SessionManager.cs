/*
 * Holds the signed-in player's session state: their user node, the groups that list them as a
 * player, and the loaded save file. Do_FetchData fills all three in that order. It must finish
 * before Do_Save or Do_DeleteSave runs, because both dereference user. Saves are serialized to
 * bytes and uploaded to the user node's file slot, while Do_LogOut only clears the local state.
 */
using Telrevia.DataCraft.Api.Models;
using Telrevia.DataCraft.Lib;
using Telrevia.DataCraft.Lib.Builders;
using Telrevia.DataCraft.Lib.Enums;
using Telrevia.DataCraft.Lib.Interfaces;
using Telrevia.DataCraft.NodeModels;
using Telrevia.DataCraft.Unity;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using Telrevia.Unity.Auth;
using UnityEngine;

namespace SELTAVEL
{
    public static class SessionManager
    {
        /// <summary>
        /// Gives the first element of the hash set, or null when there are no groups; HashSet
        /// enumeration order is unspecified.
        /// </summary>
        public static GroupNode mainGroup => groups.FirstOrDefault();
        public static UserNode user { get; private set; } = null;
        public static HashSet<GroupNode> groups { get; private set; } = new HashSet<GroupNode>();

        private static SaveFile playerSaveFile;

        public static SaveFile Get_PlayerSaveFile()
        {
            return playerSaveFile;
        }

        /// <summary>
        /// Returns null for a null user, a user with no stored file, or an empty download;
        /// otherwise it deserializes the bytes.
        /// </summary>
        public static async Awaitable<SaveFile> Get_UserSaveFile(UserNode user)
        {
            if (user == null)
                return null;
            
            if (!user.Save.HasFile)
                return null;

            byte[] bytes = await user.Save.DownloadByteArrayAsync();

            if (bytes.Get_IsEmptyCollection())
                return null;

            return SaveFile.Do_DeserializeFromBytes(bytes);
        }

        public static void Do_LogOut()
        {
            user = null;
            // Assigns a new set, so earlier references to the old set keep its contents.
            groups = new HashSet<GroupNode>();

            playerSaveFile = null;
        }

        /// <summary>
        /// As an async void method, it returns to the caller at the first await and cannot be
        /// awaited. playerSaveFile is replaced before the upload starts.
        /// </summary>
        public static async void Do_Save(SaveFile saveFile)
        {
            playerSaveFile = saveFile;
            user.DisplayName = MiriNor.Singleton<LoginStarter>.Instance.loginInfo.UserInfo.Name;
            user.SaveDate = DateTime.UtcNow.ToString();

            byte[] bytes = SaveFile.Do_SerializeToBytes(saveFile);
            
            await user.Save.UploadFileAsync(bytes, "stable_success_savefile.json", user);
            Debug.Log("SaveFile uploaded");
        }

        public static async void Do_DeleteSave()
        {
            playerSaveFile = null;
            user.SaveDate = DateTime.UtcNow.ToString();

            await user.Save.DeleteFileAsync();
            Debug.Log("SaveFile deleted");
        }

        public static async Awaitable Do_FetchData()
        {
            var dataCraftFetcher = new DataCraftFetcherGroup();
            // Requests group nodes filtered on Players by the login subject.
            IEnumerable<GroupNode> fetchedGroups = await DataCraft.GetNodesAsync<GroupNode>(b =>
            {
                b.UseDefaults<GroupNode>();
                b.AddFilter("Players", MiriNor.Singleton<LoginStarter>.Instance.loginInfo.UserInfo.Sub);
            });

            groups = fetchedGroups.Get_IsEmptyCollection()
                ? new HashSet<GroupNode>()
                : new HashSet<GroupNode>(fetchedGroups);

            UserNode fetchedUser = await DataCraft.LoginWithAccessTokenAsync<UserNode>(
                MiriNor.Singleton<LoginStarter>.Instance.loginInfo.AccessToken, MiriNor.Singleton<LoginStarter>.Instance.loginInfo.UserInfo.Sub);
            
            // The scope id is set from the fetched user before the save file is downloaded below.
            DCLib.Instance.DefaultUserScopeId = fetchedUser.AppIdentifier;
            user = fetchedUser;

            playerSaveFile = await Get_UserSaveFile(fetchedUser);
        }
    }
}
