/*
 * Signs a user in, registers them or deletes their account through an OAuth authorization-code
 * flow with PKCE, run in the external browser and finished by a deep link back into the app. Each
 * public entry point needs ClientInfo to be set, makes a fresh code verifier and challenge,
 * records which action is wanted, and then calls StartFlow. StartFlow fetches the server endpoints
 * first and then either tries a stored refresh token or opens the browser. The deep-link handler
 * checks the returned state and passes the code to RequestToken, which uses the same verifier and
 * redirect URI as the browser request.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Telrevia.Unity.Auth.HttpClient;
using Telrevia.Unity.Auth.Interfaces;
using Telrevia.Unity.Auth.Models;
using UnityEngine;

namespace Telrevia.Unity.Auth.LoginHandlers.ExternalBrowser
{
    public class ExternalBrowserLoginHandler : OauthHandlerBase, ILoginHandler
    {
        /// <summary>
        /// PKCE secret, kept until the token request sends it; only its SHA-256 challenge goes into
        /// the browser URL.
        /// </summary>
        private string _codeVerifier;
        private string _codeChallenge;
        /// <summary>
        /// Saved because the token request must send the same redirect URI that the authorization
        /// request used.
        /// </summary>
        private string _redirectUri;
        /// <summary>
        /// Anti-forgery value for the pending browser request; it is null when no request is
        /// waiting.
        /// </summary>
        private string _state;
        private enum LoginAction { Login, Register, DeleteAccount }
        private LoginAction _action;

        public override void StartLogin()
        {
            if (ClientInfo == null)
            {
                throw new Exception("Call Configure first");
            }
            _codeVerifier = GenerateNonce();
            _codeChallenge = GenerateCodeChallenge(_codeVerifier);
            _action = LoginAction.Login;
            StartFlow();
        }

        public void StartRegistration()
        {
            if (ClientInfo == null)
            {
                throw new Exception("Call Configure first");
            }
            _codeVerifier = GenerateNonce();
            _codeChallenge = GenerateCodeChallenge(_codeVerifier);
            _action = LoginAction.Register;
            // Passing false skips the refresh-token shortcut, so registration always goes through
            // the browser.
            StartFlow(false);
        }

        public void StartAccountDeletion()
        {
            if (ClientInfo == null)
            {
                throw new Exception("Call Configure first");
            }
            _codeVerifier = GenerateNonce();
            _codeChallenge = GenerateCodeChallenge(_codeVerifier);
            _action = LoginAction.DeleteAccount;
            StartFlow(false);
        }

        private async Awaitable StartFlow(bool useRefreshToken = true)
        {
            await RetrieveServerInfoAsync();
            Debug.Log(WellKnownModel.TokenEndpoint);
            string refreshToken = GetStoredRefreshToken();
            // Only login can reuse a stored refresh token; an empty token or a failed refresh
            // falls back to the browser.
            if (string.IsNullOrEmpty(refreshToken) || !useRefreshToken)
            {
                StartBrowserFlow();
            }
            else
            {
                var refreshedSession = await RefreshToken(refreshToken);
                if (refreshedSession)
                {
                    await GetUserInfoAndLoginAsync();
                }
                else
                {
                    StartBrowserFlow();
                }
            }

        }

        private void StartBrowserFlow()
        {
            Application.deepLinkActivated += onDeepLinkActivated;
            string responseType = "code";
            string scope = Uri.EscapeDataString(ClientInfo.Scope);
            // When the app has a page URL, that URL without its query string becomes the redirect
            // URI; otherwise the configured app URI is used.
            _redirectUri = string.IsNullOrEmpty(Application.absoluteURL) ? ClientInfo.AppRedirectUri : Application.absoluteURL.Split('?')[0];
            _state = GenerateNonce();
            var loginUrl = $"{WellKnownModel.AuthorizationEndpoint}?response_type={responseType}" +
                           $"&scope={scope}" +
                           $"&client_id={ClientInfo.clientId}" +
                           $"&redirect_uri={_redirectUri}" +
                           $"&code_challenge={_codeChallenge}" +
                           $"&code_challenge_method=S256" +
                           $"&state={_state}";
            switch (_action)
            {
                case LoginAction.Register:
                    // Registration uses the same query but swaps the authorization path for the
                    // registrations path.
                    loginUrl = loginUrl.Replace("/openid-connect/auth", "/openid-connect/registrations");
                    break;
                case LoginAction.DeleteAccount:
                    loginUrl =  loginUrl + "&kc_action=delete_account";
                    break;
            }

            Debug.Log("Opening url " + loginUrl);
            Application.OpenURL(loginUrl);
        }

        private void onDeepLinkActivated(string url)
        {
            Debug.Log("Deep link received: " + url);
            // Splits the query into key/value pairs and unescapes each value. A URL with no '?' or
            // a pair with no '=' makes the indexing throw, and a repeated key makes ToDictionary
            // throw.
            var queryDict = url.Split('?')[1].Split('&').ToDictionary(q => q.Split('=')[0], q => Uri.UnescapeDataString(q.Split('=')[1]));
            queryDict.TryGetValue("session_state", out var sessionState);
            // Rejects links when no request is pending or when the state does not match, so a link
            // from another request cannot complete this one.
            if (string.IsNullOrEmpty(_state) || !queryDict.TryGetValue("state", out var state) || state != _state)
            {
                Debug.LogError("Deep link does not belong to the current login request");
                return;
            }
            // Clears the state so that the same link cannot be used a second time.
            _state = null;
            if (!queryDict.TryGetValue("code", out var code))
            {
                Debug.LogError("Deep link contains no authorization code");
                OnFailure(FailureReason.AccessDeniedByUser);
                return;
            }
            RequestToken(code);
        }

        private async Awaitable RequestToken( string code)
        {
            var requestForm = new WWWForm();
            requestForm.AddField("grant_type", "authorization_code");
            requestForm.AddField("client_id", ClientInfo.clientId);
            requestForm.AddField("code_verifier", _codeVerifier);
            requestForm.AddField("code", code);
            requestForm.AddField("redirect_uri", _redirectUri);
            var accessTokenResult = await AsyncHttpClient.Instance.PostFormData<AccessTokenResponseModel>(WellKnownModel.TokenEndpoint,requestForm);
            if (!accessTokenResult.Success)
            {
                // The error "invalid_grant" is reported as an expired token; every other failure
                // is reported as a network error.
                await OnFailure(accessTokenResult.Result.Error == "invalid_grant" ? FailureReason.TokenExpired : FailureReason.NetworkError);
                return;
            }
            NewAccessTokenReceived(accessTokenResult.Result, true);
            // get user info and login
            await GetUserInfoAndLoginAsync();
        }
        
        private static string GenerateNonce()
        {
            var possibleChars = "abcdefghijklmnopqrstuvwxyz123456789";
            // 128 characters is the longest code verifier that PKCE allows.
            var result = new char[128];
            using (var rng = RandomNumberGenerator.Create())
            {
                var buffer = new byte[1];
                // The alphabet has 35 characters, so limit = 256 - 256 % 35 = 245. Bytes from 245
                // to 255 are drawn again, which makes each character equally likely, because 245
                // is 7 × 35.
                var limit = 256 - 256 % possibleChars.Length;
                for (var i = 0; i < result.Length; i++)
                {
                    int value;
                    do
                    {
                        rng.GetBytes(buffer);
                        value = buffer[0];
                    } while (value >= limit);
                    result[i] = possibleChars[value % possibleChars.Length];
                }
            }

            string randomString = new string(result);
            return randomString;
        }

        private static string GenerateCodeChallenge(string codeVerifier)
        {
            using (var sha256 = SHA256.Create())
            {
                var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(codeVerifier));
                var base64 = Convert.ToBase64String(bytes);
                // Turns standard Base64 into unpadded Base64url: '+' becomes '-', '/' becomes '_',
                // and trailing '=' is removed. A 32-byte hash gives 44 characters with one '=', so
                // the result is 43 characters.
                var formatted = Regex.Replace(base64, @"\+", "-");
                formatted = Regex.Replace(formatted, @"\/", "_");
                formatted = Regex.Replace(formatted, @"=+$", "");
                return formatted;
            }
        }
    }
}
