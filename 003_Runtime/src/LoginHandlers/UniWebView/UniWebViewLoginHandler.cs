/*
 * Runs login, registration or account deletion in a UniWebView authentication flow. Each public
 * Start method records the action and saves the screen orientation. It then replaces any flow
 * component on the GameObject with a fresh one and loads server info. Finally it sets a flag that
 * Update reads to configure and start the web view. For a plain login with a stored refresh token,
 * a refresh is tried first; every other case opens the browser flow in portrait. Token results go
 * to the base class and then to user-info login, and the saved orientation is restored after each
 * result.
 */
using System;
using Telrevia.Unity.Auth.HttpClient;
using Telrevia.Unity.Auth.Interfaces;
using Telrevia.Unity.Auth.Models;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using static System.String;

namespace Telrevia.Unity.Auth.LoginHandlers.UniWebView
{
	public class UniWebViewLoginHandler : OauthHandlerBase, ILoginHandler
	{
		/// <summary>
		/// Set by the Start methods and read in StartUniWebview; only Login may use a stored
		/// refresh token.
		/// </summary>
		private LoginAction _action;
		private UniWebViewAuthenticationFlowCustomize _uniwebviewAuth;
		public delegate void ErrorCallback();
		public delegate void UserInfoCallback(UserInfo userInfo);

		public Func<Awaitable> OnAccountDelete { get; set; } = null; 
		
		private enum LoginAction
		{
			Login,
			Register,
			DeleteAccount
		}


		/// <summary>
		/// With this returning false, every SetOrientation call writes Screen.orientation.
		/// </summary>
		private bool ShouldSkipOrientationChange()
		{
			return false;
		}

		/// <summary>
		///  Bypass UniWebview bug on different std libraries in Mac x64 builds
		/// </summary>
		private void SetOrientation(ScreenOrientation orientation)
		{
			if (ShouldSkipOrientationChange())
				return;
			
			Screen.orientation = orientation;
		}
		
		private void AddUniWebviewFlow()
		{
			// The old component is removed so that the flow configured below is the only one
			// receiving settings and listeners.
			var existingComponent = gameObject.GetComponent<UniWebViewAuthenticationFlowCustomize>();
			if (existingComponent != null)
			{
				Destroy(existingComponent);
			}

			_uniwebviewAuth = gameObject.AddComponent(typeof(UniWebViewAuthenticationFlowCustomize)) as UniWebViewAuthenticationFlowCustomize;
		}
		
		public override void StartLogin()
		{
			_action = LoginAction.Login;
			if (ClientInfo == null)
			{
				throw new Exception("Call Configure first");
			}
			// Saved so the result handlers can put the screen back after the portrait web view.
			_originalOrientation = Screen.orientation;
			AddUniWebviewFlow();
			StartFlow();
		}



		public void StartRegistration()
		{
			_action = LoginAction.Register;
			if (ClientInfo == null)
			{
				throw new Exception("Call Configure first");
			}
			_originalOrientation = Screen.orientation;
			AddUniWebviewFlow();
			StartFlow();
			
		}
		
		public void StartAccountDeletion()
		{
			_action = LoginAction.DeleteAccount;
			if (ClientInfo == null)
			{
				throw new Exception("Call Configure first");
			}
			_originalOrientation = Screen.orientation;
			AddUniWebviewFlow();
			StartFlow();
		}

		protected async Awaitable StartFlow()
		{		
			await RetrieveServerInfoAsync();
			// The web view is not opened here; the flag hands the start to the next Update call.
			_startUniWebViewOnMainThread = true;
		}

		private void StartUniWebview()
		{
			Debug.Log("Starting uniwebviewflow");
			_uniwebviewAuth.optional = new UniWebViewAuthenticationFlowCustomizeOptional();
			
			if (_action == LoginAction.Register)
			{
				_uniwebviewAuth.optional.additionalAuthenticationUriQuery = Empty;
				// Keycloak's registration page sits beside the auth endpoint, e.g.
				// ".../openid-connect/auth" becomes ".../openid-connect/registrations"; an
				// endpoint without that segment is left unchanged.
				_uniwebviewAuth.config.authorizationEndpoint = WellKnownModel.AuthorizationEndpoint.Replace("/openid-connect/auth", "/openid-connect/registrations");
			}
			else if (_action == LoginAction.DeleteAccount)
			{
				// Keycloak's kc_action parameter asks the server to run its delete-account action
				// after sign-in.
				_uniwebviewAuth.optional.additionalAuthenticationUriQuery = "kc_action=delete_account";
				_uniwebviewAuth.config.authorizationEndpoint = WellKnownModel.AuthorizationEndpoint;
			}
			else
			{
				_uniwebviewAuth.config.authorizationEndpoint = WellKnownModel.AuthorizationEndpoint;
				_uniwebviewAuth.optional.additionalAuthenticationUriQuery = Empty;
			}
			_uniwebviewAuth.config.tokenEndpoint = WellKnownModel.TokenEndpoint;
			
			_uniwebviewAuth.redirectUri = ClientInfo.AppRedirectUri;
			_uniwebviewAuth.clientId = ClientInfo.clientId;
			_uniwebviewAuth.scope = ClientInfo.Scope;
			
			// New events on each start give the fresh component exactly one listener per outcome.
			_uniwebviewAuth.OnAuthenticationErrored = new UnityEvent<long, string>();
			_uniwebviewAuth.OnAuthenticationErrored.AddListener(OnAuthError);
			
			_uniwebviewAuth.OnRefreshTokenErrored = new UnityEvent<long, string>();
			_uniwebviewAuth.OnRefreshTokenErrored.AddListener(OnRefreshTokenError);
			
			_uniwebviewAuth.OnAuthenticationFinished = new UnityEvent<UniWebViewAuthenticationStandardToken>();
			_uniwebviewAuth.OnAuthenticationFinished.AddListener(OnTokenReceived);
			
			_uniwebviewAuth.OnRefreshTokenFinished = new UnityEvent<UniWebViewAuthenticationStandardToken>();
			_uniwebviewAuth.OnRefreshTokenFinished.AddListener(OnRefreshTokenReceived);
			
			var storedRefreshToken = GetStoredRefreshToken();
			// Registration and deletion always go through the browser, even when a refresh token
			// is stored.
			if (string.IsNullOrEmpty(storedRefreshToken) || _action != LoginAction.Login)
			{
				SetOrientation(ScreenOrientation.Portrait);
				_uniwebviewAuth.StartAuthenticationFlow();
			}
			else
			{
				_uniwebviewAuth.StartRefreshTokenFlow(storedRefreshToken);
			}
		}

		/// <summary>
		/// Set by StartFlow and OnRefreshTokenError, and cleared before the call, so each setting
		/// starts the web view once.
		/// </summary>
		private bool _startUniWebViewOnMainThread = false;
		void Update()
		{
			if (_startUniWebViewOnMainThread)
			{
				_startUniWebViewOnMainThread = false;
				StartUniWebview();
			}
		}

		private void OnAuthError(long error, string message)
		{
			Debug.LogWarning("Error code: " + error + " Message: " + message);
			
			OnFailure.Invoke(FailureReason.WebviewError);
			SetOrientation(_originalOrientation);
		}

		private void OnRefreshTokenError(long error, string message)
		{
			// The rejected token is deleted and the flag set again, so StartUniWebview runs anew
			// on the next Update.
			DeleteStoredRefreshToken();
			_startUniWebViewOnMainThread = true;
			SetOrientation(_originalOrientation);
		}

		private void OnRefreshTokenReceived(UniWebViewAuthenticationStandardToken token)
		{
			NewAccessTokenReceived(new AccessTokenResponseModel()
			{
				AccessToken = token.AccessToken,
				RefreshToken = token.RefreshToken,
				ExpiresIn = token.ExpiresIn,
				Scope = token.Scope,
				TokenType = token.TokenType
			}, true);
			// Not awaited, so the orientation is restored before user info arrives.
			GetUserInfoAndLoginAsync();
			SetOrientation(_originalOrientation);
		}
		
		private void OnTokenReceived(UniWebViewAuthenticationStandardToken token)
		{
			NewAccessTokenReceived(new AccessTokenResponseModel()
			{
				AccessToken = token.AccessToken,
				RefreshToken = token.RefreshToken,
				ExpiresIn = token.ExpiresIn,
				Scope = token.Scope,
				TokenType = token.TokenType
			},true);
			SetOrientation(_originalOrientation);
			GetUserInfoAndLoginAsync();
		}
		

		/// <summary>
		/// Stays AutoRotation until a Start method records the real orientation.
		/// </summary>
		private ScreenOrientation _originalOrientation = ScreenOrientation.AutoRotation;

		/// <summary>
		/// Maps the OpenID Connect userinfo claims; email_verified is kept as a string.
		/// </summary>
		public class UserInfo
		{
			[JsonProperty("sub")]
			public string Sub { get; set; }
			
			[JsonProperty("email_verified")]
			public string EmailVerified { get; set; }
			
			[JsonProperty("preferred_username")]
			public string PreferredUserName { get; set; }
			
			[JsonProperty("given_name")]
			public string GivenName { get; set; }
			
			[JsonProperty("family_name")]
			public string FamilyName { get; set; }
			
			[JsonProperty("email")]
			public string Email { get; set; }

		}
	}
}
