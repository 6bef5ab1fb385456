using System;
using Telrevia.Unity.Auth.HttpClient;
using Telrevia.Unity.Auth.Models;
using UnityEngine;

namespace Telrevia.Unity.Auth.LoginHandlers.Apple
{
    /// <summary>
    /// Apple login handler that tries a native Apple identity token exchange first and falls back to the
    /// UniWebView flow with the Apple provider hint.
    /// </summary>
    public class AppleLoginHandler : OauthHandlerBase, Interfaces.ILoginHandler
    {
        [SerializeField] public string AppleWebProviderAlias = "apple";         // Keycloak broker for web (Managed Browser)
        [SerializeField] public string AppleNativeProviderAlias = "apple-native"; // Keycloak broker for native token exchange

        private UniWebViewAuthenticationFlowCustomize _uniwebviewAuth;
        private ScreenOrientation originalOrientation = ScreenOrientation.AutoRotation;
        /// <summary>
        /// Set from async code and consumed in Update, so the web view always starts from Unity's
        /// frame loop.
        /// </summary>
        private bool startUniWebViewOnMainThread = false;

        /// <summary>
        /// Optional override for obtaining the Apple ID token (JWT).
        /// Useful for testing in Editor or on platforms without AuthenticationServices.
        /// </summary>
        public Func<Awaitable<string>> OnRequestAppleIdentityToken { get; set; }

        /// <summary>
        /// Starts the login sequence without waiting for it to finish.
        /// </summary>
        public override void StartLogin()
        {
            // Captured before anything changes it; every completion path restores this value,
            // including the portrait switch in the interactive web flow.
            originalOrientation = Screen.orientation;
            if (ClientInfo == null)
            {
                // Thrown before StartFlow runs, so a missing configuration surfaces synchronously
                // to the caller.
                throw new Exception("Call Configure first");
            }

            StartFlow();
        }

        /// <summary>
        /// Entry point for automatic login based on ID or Refresh token
        /// </summary>
        /// <returns>A task that returns true if login with IDToken or RefreshToken was successful</returns>
        public async Awaitable<bool> TryAutoLogin()
        {
            // Tries the stored refresh token, then the native exchange; never opens the web view.
            // Returns true only when one of them logged in.
            string storedRefresh = GetStoredRefreshToken();
            if (!string.IsNullOrEmpty(storedRefresh))
            {
                if (await RefreshToken(storedRefresh))
                {
                    await GetUserInfoAndLoginAsync();
                    return true;
                }
            }

            return await TryAppleSignInAndExchangeAsync();
        }
        /// <summary>
        /// Starts the interactive login flow (Native Apple then UniWebView fallback).
        /// </summary>
        async Awaitable StartFlow()
        {
            // Fetch server info first
            await RetrieveServerInfoAsync();

            // Try automatic login
            string storedRefresh = GetStoredRefreshToken();
            if (!string.IsNullOrEmpty(storedRefresh))
            {
                // Try refreshing first; if it fails, fall back to interactive login.
                bool refreshed = await RefreshToken(storedRefresh);
                if (refreshed)
                {
                    await GetUserInfoAndLoginAsync();
                    return;
                }
            }

            // Assigned only when unset, so a test or Editor override supplied by the caller is
            // kept.
            if (OnRequestAppleIdentityToken == null)
                OnRequestAppleIdentityToken = AppleSignInBridge.SignInAndGetIdToken;

            bool nativeSuccess = await TryAppleSignInAndExchangeAsync();
            // False covers an empty token, a rejected exchange and any exception thrown during the
            // attempt.
            if (!nativeSuccess)
            {
                // Fallback to existing UniWebView flow
                startUniWebViewOnMainThread = true; // Ensure LoadURL happens on main thread
            }
        }

        /// <summary>
        /// Attempts native Apple sign-in (if provided) and performs RFC 8693 token exchange with Keycloak.
        /// Returns true if the flow completed successfully.
        /// </summary>
        async Awaitable<bool> TryAppleSignInAndExchangeAsync()
        {
            // Any failure, including the token delegate throwing, becomes false so the caller can
            // fall back to the web view.
            try
            {
                // Obtain Apple identity token (JWT) from native plugin or provided delegate
                var appleIdToken = await OnRequestAppleIdentityToken();
                if (string.IsNullOrEmpty(appleIdToken))
                {
                    Debug.LogWarning("Received empty Apple ID token. Falling back to UniWebView.");
                    return false;
                }

                // RFC 8693 token exchange against the Apple IdP alias in Keycloak (e.g., "apple-native")
                var form = new WWWForm();
                form.AddField("client_id", ClientInfo.clientId);
                form.AddField("grant_type", "urn:ietf:params:oauth:grant-type:token-exchange");
                form.AddField("subject_token", appleIdToken);
                form.AddField("subject_token_type", "urn:ietf:params:oauth:token-type:id_token");
                form.AddField("requested_token_type", "urn:ietf:params:oauth:token-type:access_token");
                if (!string.IsNullOrEmpty(ClientInfo.Scope))
                    form.AddField("scope", ClientInfo.Scope);
                // subject_issuer tells Keycloak which identity provider alias should validate the
                // Apple token; omitted when the alias is empty.
                if (!string.IsNullOrEmpty(AppleNativeProviderAlias))
                    form.AddField("subject_issuer", AppleNativeProviderAlias);

                var exchangeResult = await AsyncHttpClient.Instance.PostFormData<AccessTokenResponseModel>(
                    WellKnownModel.TokenEndpoint,
                    form);

                if (exchangeResult.Success)
                {
                    await NewAccessTokenReceived(exchangeResult.Result, true);
                    await GetUserInfoAndLoginAsync();
                    Screen.orientation = originalOrientation;
                    return true;
                }

                // The response body is logged to show why Keycloak rejected the exchange.
                Debug.LogWarning($"Apple token exchange failed. Status: {exchangeResult.StatusCode}. Body: {exchangeResult.Body}");
                return false;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Exception during Apple sign-in exchange: " + ex.Message);
                return false;
            }
        }

        void StartUniWebviewWithAppleHint()
        {
            Debug.Log("Starting UniWebView auth flow with kc_idp_hint=apple");
            _uniwebviewAuth = this.gameObject.AddComponent(typeof(UniWebViewAuthenticationFlowCustomize)) as UniWebViewAuthenticationFlowCustomize;
            _uniwebviewAuth.config.authorizationEndpoint = WellKnownModel.AuthorizationEndpoint;
            _uniwebviewAuth.config.tokenEndpoint = WellKnownModel.TokenEndpoint;
            _uniwebviewAuth.redirectUri = ClientInfo.AppRedirectUri;
            _uniwebviewAuth.clientId = ClientInfo.clientId;
            _uniwebviewAuth.scope = ClientInfo.Scope;
            _uniwebviewAuth.optional = new UniWebViewAuthenticationFlowCustomizeOptional();
            // kc_idp_hint asks Keycloak to go straight to the broker with this alias instead of
            // showing its own login page.
            _uniwebviewAuth.optional.additionalAuthenticationUriQuery = "kc_idp_hint=" + AppleWebProviderAlias;

            // Events are created here before listeners are attached, so the handlers bind to these
            // instances.
            _uniwebviewAuth.OnAuthenticationErrored = new UnityEngine.Events.UnityEvent<long, string>();
            _uniwebviewAuth.OnAuthenticationErrored.AddListener(OnAuthError);
            _uniwebviewAuth.OnRefreshTokenErrored = new UnityEngine.Events.UnityEvent<long, string>();
            _uniwebviewAuth.OnRefreshTokenErrored.AddListener(OnRefreshTokenError);

            _uniwebviewAuth.OnAuthenticationFinished = new UnityEngine.Events.UnityEvent<UniWebViewAuthenticationStandardToken>();
            _uniwebviewAuth.OnAuthenticationFinished.AddListener(OnTokenReceived);
            _uniwebviewAuth.OnRefreshTokenFinished = new UnityEngine.Events.UnityEvent<UniWebViewAuthenticationStandardToken>();
            _uniwebviewAuth.OnRefreshTokenFinished.AddListener(OnRefreshTokenReceived);
            var refreshToken = GetStoredRefreshToken();
            // Portrait is forced only for the interactive page; the refresh flow shows no UI, so
            // orientation is left as is.
            if (string.IsNullOrEmpty(refreshToken))
            {
                Screen.orientation = ScreenOrientation.Portrait;
                // Standard authorization code flow with PKCE
                _uniwebviewAuth.StartAuthenticationFlow();
            }
            else
            {
                // Try silent refresh first
                _uniwebviewAuth.StartRefreshTokenFlow(refreshToken);
            }
        }

        void Update()
        {
            if (startUniWebViewOnMainThread)
            {
                // Cleared before starting so one request starts exactly one flow; a later refresh
                // error sets it again.
                startUniWebViewOnMainThread = false;
                StartUniWebviewWithAppleHint();
            }
        }

        void OnAuthError(long error, string message)
        {
            Debug.LogWarning($"Error code: {error} Message: {message}");
            OnFailure.Invoke(FailureReason.WebviewError);
            Screen.orientation = originalOrientation;

        }

        void OnRefreshTokenError(long error, string message)
        {
            // Removing the stored token makes the restarted flow take the authorization-code
            // branch instead of retrying the same refresh.
            DeleteStoredRefreshToken();
            startUniWebViewOnMainThread = true;
            Screen.orientation = originalOrientation;
        }

        /// <summary>
        /// Maps the UniWebView token onto the same model the native exchange produces, so both
        /// paths store tokens the same way.
        /// </summary>
        void OnRefreshTokenReceived(UniWebViewAuthenticationStandardToken token)
        {
            NewAccessTokenReceived(new AccessTokenResponseModel
            {
                AccessToken = token.AccessToken,
                RefreshToken = token.RefreshToken,
                ExpiresIn = token.ExpiresIn,
                Scope = token.Scope,
                TokenType = token.TokenType
            }, true);
            GetUserInfoAndLoginAsync();

            Screen.orientation = originalOrientation;
        }

        void OnTokenReceived(UniWebViewAuthenticationStandardToken token)
        {
            AccessTokenResponseModel model = new AccessTokenResponseModel
            {
                AccessToken = token.AccessToken,
                RefreshToken = token.RefreshToken,
                ExpiresIn = token.ExpiresIn,
                Scope = token.Scope,
                TokenType = token.TokenType
            };
            NewAccessTokenReceived(model, true);
            Screen.orientation = originalOrientation;
            GetUserInfoAndLoginAsync();
        }
    }
}
