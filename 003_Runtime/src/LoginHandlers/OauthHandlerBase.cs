/*
 * Runs an OAuth/OpenID login session for a Unity component. It fetches the server's discovery
 * document, refreshes tokens against its token endpoint, and schedules the next refresh with
 * MonoBehaviour.Invoke. Derived classes implement StartLogin and call NewAccessTokenReceived once
 * they hold tokens; that method stores the token model, notifies OnAccessTokenRefreshed, persists
 * the refresh token and schedules RefreshTokenWithCurrentToken. ClientInfo must be set, through
 * Configure or an argument, before any key lookup or request, and RetrieveServerInfoAsync must
 * succeed before any WellKnownModel endpoint is read. Refresh tokens live in memory and in
 * PlayerPrefs, AES-encrypted under a key derived from the device identifier.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Telrevia.Unity.Auth.HttpClient;
using Telrevia.Unity.Auth.Models;
using UnityEngine;

namespace Telrevia.Unity.Auth.LoginHandlers
{
    public abstract class OauthHandlerBase : MonoBehaviour
    {
         /// <summary>
         /// Static, so it is shared by every handler; the setter rejects null, so UserInfoType
         /// never resolves to null.
         /// </summary>
         static Type _defaultUserInfoType = typeof(UserInfoModel);
        Type _userInfoType;
        /// <summary>
        /// Holds a Func&lt;LoginInfo&lt;TUserInfo&gt;, Awaitable&gt; for whatever TUserInfo was
        /// given; typing it as Delegate lets one field hold any of them, and
        /// GetUserInfoAndLoginAsync invokes it by reflection.
        /// </summary>
        Delegate _customOnLoginCallback;

        public static Type DefaultUserInfoType
        {
            get => _defaultUserInfoType;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                _defaultUserInfoType = value;
            }
        }

        public Type UserInfoType
        {
            // A per-instance type wins; setting it to null falls back to the shared default.
            get => _userInfoType ?? DefaultUserInfoType;
            set => _userInfoType = value;
        }
        /// <summary>
        /// In-memory copy of the refresh token; GetStoredRefreshToken returns it before reading
        /// PlayerPrefs, and Logout clears it.
        /// </summary>
        string _refreshToken = "";
        
        public abstract void StartLogin();
        public Func<LoginInfo, Awaitable> OnLogin { get; set; }

        /// <summary>
        /// Also sets UserInfoType, so the userinfo response is deserialized as TUserInfo; while
        /// this callback is set, GetUserInfoAndLoginAsync calls it instead of OnLogin.
        /// </summary>
        public void SetOnLoginCallback<TUserInfo>(Func<LoginInfo<TUserInfo>, Awaitable> callback)
        {
            _customOnLoginCallback = callback;
            UserInfoType = typeof(TUserInfo);
        
        }
        public Func<string, Awaitable> OnAccessTokenRefreshed { get; set; }
        public Func<Awaitable> OnLogout { get; set; }

        public Func<FailureReason, Awaitable> OnFailure { get; set; }

        protected WellKnownModel WellKnownModel { get; set; }
        protected AccessTokenResponseModel TokenModel { get; set; }
        protected ClientInfo ClientInfo { get; set; }
        
        /// <summary>
        /// Both stored copies of the refresh token are cleared and the pending refresh is cancelled
        /// first, so no scheduled refresh runs with the old token; the two revocations are started
        /// without awaiting them, so OnLogout can run before they finish.
        /// </summary>
        public virtual async void Logout()
        {
            DeleteStoredRefreshToken();
            _refreshToken = "";
            CancelInvoke(nameof(RefreshTokenWithCurrentToken));
            // TokenModel is null if no token was ever received; the null-conditional then passes
            // null, and RevokeToken returns early on it.
            RevokeToken(TokenModel?.AccessToken);
            RevokeToken(TokenModel?.RefreshToken);
            if (OnLogout != null)
            {
                await OnLogout();
            }
        }

        /// <summary>
        /// Cancels the refresh that NewAccessTokenReceived scheduled.
        /// </summary>
        public void OnDestroy()
        {
            CancelInvoke(nameof(RefreshTokenWithCurrentToken));
        }

        public void Configure(ClientInfo clientInfo)
        {
            ClientInfo = clientInfo;
        }
        
        public void StartLogin(ClientInfo clientInfo)
        {
            Configure(clientInfo);
            StartLogin();
        }
        
        /// <summary>
        /// Returns false without calling OnFailure when ClientInfo is missing or no refresh token
        /// is stored; a failed refresh reports EarlyLoginAttemptFailed and also returns false.
        /// </summary>
        public async Awaitable<bool> AttemptEarlyRefreshFlowAsync(ClientInfo clientInfo = null)
        {
            if (clientInfo != null)
            {
                ClientInfo = clientInfo;
            }else if (ClientInfo == null)
            {
                Debug.LogError("ClientInfo must be given to AttemptEarlyRefreshFlowAsync or be set using Configure(clientInfo) first.");
                return false;
            }
            // Must precede RefreshToken, which posts to WellKnownModel.TokenEndpoint; an
            // OfflineException thrown after the retries are exhausted propagates out of this
            // method.
            await RetrieveServerInfoAsync();
            var refreshToken = GetStoredRefreshToken();
            if (string.IsNullOrEmpty(refreshToken))
            {
                return false;
            }
            var success = await RefreshToken(refreshToken);
            if (success)
            {
                await GetUserInfoAndLoginAsync();
                return true;
            }
            
            await OnFailure(FailureReason.EarlyLoginAttemptFailed);
            return false;
        }
        
        /// <summary>
        /// Posts client_id and the token as a form to the discovery document's revocation endpoint;
        /// a null or empty token sends nothing.
        /// </summary>
        protected async Awaitable RevokeToken(string token)
        {
            if (string.IsNullOrEmpty(token)) return;
            var form = new WWWForm();
            form.AddField("client_id", ClientInfo.clientId);
            form.AddField("token", token);
            await AsyncHttpClient.Instance.Post(WellKnownModel.RevokactionEndpoint, form);
        }

        protected void DeleteStoredRefreshToken()
        {
            PlayerPrefs.DeleteKey(GetRefreshTokenKey());
        }

        /// <summary>
        /// The key is the base64 SHA-256 of the device identifier, client id and a suffix, so each
        /// client on a device gets its own slot; 32 hash bytes always give a 44-character key.
        /// </summary>
        protected string GetRefreshTokenKey()
        {
            using (var sha256Hash = SHA256.Create())
            {
                return Convert.ToBase64String(sha256Hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier+"_"+ClientInfo.clientId+"_refreshtoken")));
            }
        }
        /// <summary>
        /// Each failure waits retryCount seconds (0, 1, …, 5) and recurses; the call with
        /// retryCount 6 reports NetworkError and throws, so at most seven requests are made, with
        /// 15 seconds of waiting in total.
        /// </summary>
        protected virtual async Awaitable RetrieveServerInfoAsync(int retryCount = 0)
        {
            var wellKnown = await AsyncHttpClient.Instance.Get<WellKnownModel>(ClientInfo.baseUrl + "/.well-known/openid-configuration");
            if (!wellKnown.Success)
            {
                if (retryCount > 5)
                {
                    await OnFailure(FailureReason.NetworkError);
                    throw new OfflineException(wellKnown.ErrorMessage);
                }
                await Awaitable.WaitForSecondsAsync(retryCount);
                await RetrieveServerInfoAsync(retryCount+1);
            }
            else
            {
                Debug.Log("succesfully retrieved wellknown info");
                WellKnownModel = wellKnown.Result;
            }
        }
        
        /// <summary>
        /// The stored value is "IV||ciphertext", both base64; base64 never contains '|', so a value
        /// written by StoreRefreshToken splits into exactly two parts.
        /// </summary>
        protected string GetStoredRefreshToken()
        {
            if(!string.IsNullOrEmpty(_refreshToken))
                return _refreshToken;
            
            var concatStored = PlayerPrefs.GetString(GetRefreshTokenKey());

            if (string.IsNullOrEmpty(concatStored))
                return string.Empty;

            var delimitersIndex = concatStored.Split("||");
            var ivString = delimitersIndex[0];
            var tokenBytes = Convert.FromBase64String(delimitersIndex[1]);

            // Decrypts with the IV read from storage, because StoreRefreshToken generated a fresh
            // one.
            using (Aes aesAlg = GetSymmetricEncryptionKey(ivString))
            {
                using (ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV))
                {
                    using (var msEncrypt = new MemoryStream(tokenBytes))
                    using (var csEncrypt = new CryptoStream(msEncrypt, decryptor, CryptoStreamMode.Read))
                    using (var srEncrypt = new StreamReader(csEncrypt))
                    {
                        var decryptedBytes = System.Text.Encoding.UTF8.GetBytes(srEncrypt.ReadToEnd());
                        return System.Text.Encoding.UTF8.GetString(decryptedBytes);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the in-memory copy first; each call encrypts under a new random IV, which is
        /// stored in clear in front of the ciphertext.
        /// </summary>
        protected void StoreRefreshToken(string refreshToken)
        {
            _refreshToken = refreshToken;
            var storageKey = GetRefreshTokenKey();
         
            // encrypt the refresh token, then store it together with its IV
            using (Aes aesAlg = GetSymmetricEncryptionKey())
            {
                using (ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV))
                {
                    byte[] encrypted;
                    using (var msEncrypt = new MemoryStream())
                    {
                        using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(refreshToken);
                        }

                        // Read only after the writer and CryptoStream are disposed, because
                        // disposing flushes the final padded block; reading earlier would miss it.
                        encrypted = msEncrypt.ToArray();
                    }
                    
                    var toStoreEncrypted = Convert.ToBase64String(encrypted);
                    
                    PlayerPrefs.SetString(storageKey, Convert.ToBase64String(aesAlg.IV)+"||"+toStoreEncrypted);
                }
            }
        }

        /// <summary>
        /// Builds the key from the first 16 characters of the device identifier, padding a shorter
        /// one with 'M'. For example, "abcdefghij" becomes "abcdefghijMMMMMM". For an ASCII
        /// identifier this gives 16 key bytes, an AES-128 key.
        /// </summary>
        Aes GetSymmetricEncryptionKey(string iv = "")
        {
            Aes aesAlg = Aes.Create();
                             
            // if needed, pad the key to match the 16-byte requirement
            var key = SystemInfo.deviceUniqueIdentifier;

            if (key.Length < 16)
            {
                // pad the key with 'M' characters
                key = key.PadRight(16, 'M');
            }
            else
            {
                // truncate the key to the first 16 characters
                key = key.Substring(0, 16);
            }
            aesAlg.Key = System.Text.Encoding.UTF8.GetBytes(key);
            // An empty iv means encryption, which needs a fresh IV; otherwise the stored IV is
            // decoded for decryption.
            if (string.IsNullOrEmpty(iv))
            {
                aesAlg.GenerateIV();
            }
            else
            {
                aesAlg.IV = Convert.FromBase64String(iv);
            }

            return aesAlg;
        }

       /// <summary>
       /// Schedules the refresh 30 seconds before expiry, but never sooner than 30 seconds. For
       /// example, ExpiresIn 300 gives 270 s, while ExpiresIn 45 gives max(15, 30) = 30 s.
       /// </summary>
       protected async Awaitable NewAccessTokenReceived(AccessTokenResponseModel tokenInfo, bool invokeRefreshTokenFlowOnExpiry = true)
        {
            Debug.Log($"New token received.");

            TokenModel = tokenInfo;

            // ExpiresIn is in seconds
            var expiresIn = TokenModel.ExpiresIn;
            if (invokeRefreshTokenFlowOnExpiry && expiresIn < 30f)
            {
                Debug.LogWarning($"Token expires in a very short time: {expiresIn} seconds.");
            }
            
            await OnAccessTokenRefreshed(tokenInfo.AccessToken);

            // If the response carries no refresh token, the previously stored one is kept.
            if (!string.IsNullOrEmpty(tokenInfo.RefreshToken))
            {
                StoreRefreshToken(tokenInfo.RefreshToken);
            }

            if (invokeRefreshTokenFlowOnExpiry)
            {
                var waitFor = Math.Max(expiresIn - 30f, 30f);
                Debug.Log($"Will refresh token in {waitFor} seconds.");
                // CancelInvoke with no name clears every pending Invoke on this component, so only
                // one refresh stays scheduled.
                CancelInvoke();
                Invoke(nameof(RefreshTokenWithCurrentToken), waitFor);   
            }
        }

        /// <summary>
        /// Non-async and public, so Invoke can call it by name; it starts RefreshToken without
        /// awaiting it, and rescheduling happens inside RefreshToken on success.
        /// </summary>
        public void RefreshTokenWithCurrentToken()
        {
            Debug.Log("calling RefreshToken");
            RefreshToken(TokenModel.RefreshToken, 0);
        }
        
        public async Awaitable GetUserInfoAndLoginAsync()
        {
            var userInfo = await AsyncHttpClient.Instance.Get(UserInfoType, WellKnownModel.UserInfoEndpoint, TokenModel.AccessToken);
            if (!userInfo.Success)
            {
                Debug.LogError($"Failed to get userinfo. Statuscode: {userInfo.StatusCode}. Received body: {userInfo.Body}. Maybe you forgot to add openid as a scope?");
                await OnFailure(FailureReason.NetworkError);
                return;
            }

            if (_customOnLoginCallback != null)
            {
                // The generic type is known only at runtime, so LoginInfo<UserInfoType> is built
                // by reflection. Its AccessToken and UserInfo properties are filled in, and the
                // Awaitable returned by DynamicInvoke is awaited.
                var customInfoType = typeof(LoginInfo<>).MakeGenericType(UserInfoType);
                var customInfo = Activator.CreateInstance(customInfoType)!;
                customInfoType.GetProperty(nameof(LoginInfo.AccessToken))!.SetValue(customInfo, TokenModel.AccessToken);
                customInfoType.GetProperty(nameof(LoginInfo.UserInfo))!.SetValue(customInfo, userInfo.Result);
                await (Awaitable) _customOnLoginCallback.DynamicInvoke(customInfo);
                return;
            }
        
            // The cast requires UserInfoType to be UserInfoModel or a type derived from it.
            var info = new LoginInfo
            {
                AccessToken = TokenModel.AccessToken,
                UserInfo = (UserInfoModel)userInfo.Result
            };
            await OnLogin(info);
        }
        
        public async Awaitable<object> GetUserInfoAsync()
        {
            var userInfo = await AsyncHttpClient.Instance.Get(UserInfoType, WellKnownModel.UserInfoEndpoint, TokenModel.AccessToken);
            return userInfo.Result;
        }
        
        /// <summary>
        /// Uses TUserInfo directly and ignores UserInfoType.
        /// </summary>
        public async Awaitable<TUserInfo> GetUserInfoAsync<TUserInfo>() where TUserInfo : class
        {
            var userInfo = await AsyncHttpClient.Instance.Get(typeof(TUserInfo), WellKnownModel.UserInfoEndpoint, TokenModel.AccessToken);
            return (TUserInfo) userInfo.Result;
        }
        
        /// <summary>
        /// On success, NewAccessTokenReceived schedules the next refresh. "invalid_grant" deletes
        /// the stored token and reports TokenExpired without retrying. Other failures retry after
        /// 0.5, 1.5 and 2.5 seconds, so four requests are made before NetworkError is reported.
        /// </summary>
        protected async Awaitable<bool> RefreshToken(string refreshToken, int retryCount = 0)
        {
            var form = new WWWForm();
            form.AddField("client_id", ClientInfo.clientId);
            form.AddField("grant_type", "refresh_token");
            form.AddField("refresh_token", refreshToken);
            Debug.Log("doing refresh.");
            var tokenResult = await AsyncHttpClient.Instance.PostFormData<AccessTokenResponseModel>(WellKnownModel.TokenEndpoint ?? "", form);
            if (tokenResult.Success)
            {
                await NewAccessTokenReceived(tokenResult.Result, invokeRefreshTokenFlowOnExpiry: true);
                return true;
            }
            // On failure, Result is read for its Error field, which carries the OAuth error code
            // from the response body.
            if (tokenResult.Result.Error == "invalid_grant")
            {
                // token expired
                Debug.Log($"Token expired");
                DeleteStoredRefreshToken();
                await OnFailure(FailureReason.TokenExpired);
                return false;
            }

            //retry it some times before failing
            if (retryCount < 3)
            {
                Debug.LogWarning($"Refresh token failed: {tokenResult.ErrorMessage}, retrying...");
                await Awaitable.WaitForSecondsAsync((float) 0.5 + retryCount);
                return await RefreshToken(refreshToken, retryCount+1);
            }
            
            Debug.LogWarning("Refreshing token with several retries failed.");
            Debug.LogWarning($"The received status code was: {tokenResult.StatusCode}");
            Debug.LogWarning($"The received body was: {tokenResult.Body}");
            await OnFailure(FailureReason.NetworkError);
            return false;
        }
    }
}
