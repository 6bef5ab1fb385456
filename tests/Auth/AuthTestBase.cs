using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using Backend;
using Telrevia.Unity.Auth.LoginHandlers;
using Telrevia.Unity.Auth.Models;
using Tests.Support;
using UnityEngine;

namespace Tests.Auth
{
	/// <summary>A fresh world per test with a login handler wired as LoginStarter wires it, and a browser for the host's part.</summary>
	public abstract class AuthTestBase : IDisposable
	{
		protected const string User = "lotte", Password = "paard123", ClientId = "stable-success", RedirectUri = "stablesuccess://login";
		protected readonly BackendFixture backend;
		protected readonly ClientInfo clientInfo;
		protected readonly SignInRealm realm;
		/// <summary>
		/// The client is shared by every test. Redirects are not followed, so SubmitForm can read
		/// the Location of a 302. Cookies are off, so no sign-in session carries from one test to
		/// the next.
		/// </summary>
		protected static readonly HttpClient browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });

		protected LoginInfo login;
		protected readonly List<FailureReason> failures = new List<FailureReason>();
		protected readonly List<string> refreshedTokens = new List<string>();
		protected int logouts;

		protected AuthTestBase(BackendFixture backend)
		{
			this.backend = backend;
			// UniWebViewHost's fields are static and some tests change them, so every test sets
			// them again after the reset.
			UnityHost.Reset();
			UniWebViewHost.Username = User;
			UniWebViewHost.Password = Password;
			// Cleared so a later assertion on LastUrl sees only pages opened in this test.
			UniWebViewHost.LastUrl = null;
			realm = SignInServer.RealmOf(backend.Url);
			clientInfo = new ClientInfo { clientId = ClientId, baseUrl = backend.Url + "/realms/telrevia", AppRedirectUri = RedirectUri, Scope = "openid profile email" };
		}

		public virtual void Dispose() => UnityHost.Reset();

		protected string Realm => clientInfo.baseUrl;

		/// <summary>A handler on its own GameObject, its callbacks set as LoginStarter sets them.</summary>
		protected T NewHandler<T>() where T : OauthHandlerBase
		{
			var handler = new GameObject(typeof(T).Name).AddComponent<T>();
			// These lambdas never await, so each callback records its value before it returns.
			handler.OnLogin = async info => { login = info; };
			handler.OnAccessTokenRefreshed = async token => { refreshedTokens.Add(token); };
			handler.OnFailure = async reason => { failures.Add(reason); };
			handler.OnLogout = async () => { logouts++; };
			return handler;
		}

		protected static bool Run(Func<bool> condition, int maxFrames = 20000) => UnityHost.RunUntil(condition, maxFrames);

		/// <summary>The user's browser: posts the form on the page at url and returns where the server redirects (null when it shows a page).</summary>
		protected static string SubmitForm(string url, params (string key, string value)[] fields)
		{
			var response = browser.PostAsync(url, Form(fields)).GetAwaiter().GetResult();
			// Only a 302 counts as a redirect. Any other status, a 303 included, gives null, as a
			// page would.
			return response.StatusCode == HttpStatusCode.Redirect ? response.Headers.Location.OriginalString : null;
		}

		protected static FormUrlEncodedContent Form(params (string key, string value)[] fields)
		{
			var pairs = new List<KeyValuePair<string, string>>();
			foreach (var (key, value) in fields)
				pairs.Add(new KeyValuePair<string, string>(key, value));
			return new FormUrlEncodedContent(pairs);
		}

		/// <summary>A call to the token endpoint, as another client of the realm would make it.</summary>
		protected (HttpStatusCode status, JsonObject body) TokenCall(params (string key, string value)[] fields)
		{
			var response = browser.PostAsync(Realm + "/protocol/openid-connect/token", Form(fields)).GetAwaiter().GetResult();
			// The body must be a JSON object; any other body makes Parse or AsObject throw.
			return (response.StatusCode, JsonNode.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult()).AsObject());
		}

		protected HttpStatusCode UserInfoStatus(string accessToken)
		{
			var request = new HttpRequestMessage(HttpMethod.Get, Realm + "/protocol/openid-connect/userinfo");
			request.Headers.Add("Authorization", "Bearer " + accessToken);
			return browser.SendAsync(request).GetAwaiter().GetResult().StatusCode;
		}
	}
}
