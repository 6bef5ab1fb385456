/*
 * Logs a user in with the OAuth password grant, trying a stored refresh token before asking for
 * credentials. After server info is loaded, a refresh token that is found and refreshes
 * successfully leads straight to user-info login. Otherwise the host's form event is raised with a
 * callback. Submitting that callback posts the credentials to the token endpoint, and a failed
 * post raises the form again with its flag set. Configure must have set ClientInfo before
 * StartLogin.
 */
using System;
using Telrevia.Unity.Auth.HttpClient;
using Telrevia.Unity.Auth.Interfaces;
using Telrevia.Unity.Auth.Models;
using UnityEngine;
using UnityEngine.Events;

namespace Telrevia.Unity.Auth.LoginHandlers.Password
{
	public class PasswordGrantLoginHandler : OauthHandlerBase, ILoginHandler
	{
		/// <summary>
		/// Called by the form with the entered values; a null or empty twofactor leaves the otp
		/// field out of the request.
		/// </summary>
		public delegate Awaitable LoginSubmittedCallback(string username, string password, string twofactor);

		[SerializeField]
		public UnityEvent<LoginSubmittedCallback, bool> ShowLoginFormFunction;

		public override void StartLogin()
		{
			if (ClientInfo == null)
			{
				throw new Exception("Call Configure first");
			}
			Debug.LogWarning("Warning: Using password flow is deprecated and will be removed in OAuth2.1");
			// Not awaited, so StartLogin returns before server info or any token request finishes.
			StartFlow();
		}
		
		private async Awaitable StartFlow()
		{
			await RetrieveServerInfoAsync();
			
			var refreshToken = GetStoredRefreshToken();
			if (String.IsNullOrEmpty(refreshToken))
			{
				ShowLoginFormFunction.Invoke(StartPasswordFlow, false);
			}
			else
			{
				var refreshSuccessful = await RefreshToken(refreshToken);
				if (refreshSuccessful)
				{
					await GetUserInfoAndLoginAsync();
				}
				else
				{
					ShowLoginFormFunction.Invoke(StartPasswordFlow, false);
				}
			}
		}

		private async Awaitable StartPasswordFlow(string username, string password, string twofactor)
		{
			GetStoredRefreshToken();
			
			var form = new WWWForm();
			form.AddField("grant_type","password");
			form.AddField("username", username);
			form.AddField("password", password);
			form.AddField("client_id", ClientInfo.clientId);
			form.AddField("scope", ClientInfo.Scope);
			if (!string.IsNullOrEmpty(twofactor))
			{
				form.AddField("otp", twofactor);
			}

			// A missing token endpoint becomes an empty URL rather than a null argument.
			var tokenResult = await AsyncHttpClient.Instance.PostFormData<AccessTokenResponseModel>(WellKnownModel.TokenEndpoint ?? "", form);

			if (!tokenResult.Success)
			{
				Debug.Log("Login failed: " + tokenResult.Result.Error + ", " + tokenResult.Result.ErrorDescription);
				
				ShowLoginFormFunction.Invoke(StartPasswordFlow, true);
				return;
			}
			
			NewAccessTokenReceived(tokenResult.Result, true);
			
			await GetUserInfoAndLoginAsync();
		}
	}
}
