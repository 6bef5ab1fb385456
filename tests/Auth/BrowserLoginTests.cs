/*
 * Drives each browser-based login handler against the backend fixture and checks what the game
 * sees: the URL it opens, the deep link or web-view result it acts on, and the login, failures,
 * refreshedTokens and logouts state that the tests read from their base class. The
 * external-browser tests play the user's part: they submit the opened page's form and raise the
 * returned redirect as a deep link. The web-view tests let UniWebViewHost sign in by itself, and
 * the WebGL test posts tokens and events with SendMessage as the host page would. Each test polls
 * with Run until the expected callback has arrived.
 */
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using Telrevia.Unity.Auth.LoginHandlers;
using Telrevia.Unity.Auth.LoginHandlers.Apple;
using Telrevia.Unity.Auth.LoginHandlers.ExternalBrowser;
using Telrevia.Unity.Auth.LoginHandlers.UniWebView;
using Telrevia.Unity.Auth.LoginHandlers.WebGL;
using Tests.Support;
using UnityEngine;
using Xunit;

namespace Tests.Auth
{
	/// <summary>Logins through a browser: the external browser (PKCE, deep link back), the in-app web view, Apple, and the WebGL host page.</summary>
	public class BrowserLoginTests : AuthTestBase, IClassFixture<BackendFixture>
	{
		public BrowserLoginTests(BackendFixture backend) : base(backend) { }

		/// <summary>The game opens the system browser; the user signs in there and the browser sends the redirect back as a deep link.</summary>
		private string signInInBrowser(params (string, string)[] fields)
		{
			// Run polls until the handler has opened a URL, and SubmitForm then posts the given
			// fields to that page; callers raise the result as the deep link, and the deletion
			// test expects null from it.
			Assert.True(Run(() => UnityHost.LastOpenedUrl != null));
			return SubmitForm(UnityHost.LastOpenedUrl, fields);
		}

		/// <summary>
		/// Adds a user with a fresh random id straight to the realm, so the deletion test has an
		/// account of its own to remove.
		/// </summary>
		private void addUser(string username) => realm.AddUser(System.Guid.NewGuid().ToString(), username, "wortel", new JsonObject { ["name"] = username });

		/// <summary>
		/// Checks an account by a direct password-grant token request that bypasses the handlers;
		/// the deletion tests use it to confirm that the account no longer works.
		/// </summary>
		private bool canSignIn(string username, string password) =>
			TokenCall(("client_id", ClientId), ("grant_type", "password"), ("username", username), ("password", password)).status == HttpStatusCode.OK;

		[Fact]
		public void ExternalBrowserLoginWithPkce()
		{
			// StartLogin opens the authorization URL; the checks below confirm that it asked for
			// an S256 PKCE challenge and that the redirect starts with the state.
			NewHandler<ExternalBrowserLoginHandler>().StartLogin(clientInfo);

			string redirect = signInInBrowser(("username", User), ("password", Password));
			Assert.Contains("code_challenge_method=S256", UnityHost.LastOpenedUrl);
			Assert.StartsWith(RedirectUri + "?state=", redirect);
			// Given the redirect as a deep link, the handler matches the state and exchanges the
			// code for tokens, after which login is set.
			UnityHost.RaiseDeepLink(redirect);

			Assert.True(Run(() => login != null));
			Assert.Equal("lotte", login.UserInfo.Username);
		}

		[Fact]
		public void DeepLinkWithAnotherStateIsIgnored()
		{
			var handler = NewHandler<ExternalBrowserLoginHandler>();
			handler.StartLogin(clientInfo);
			string redirect = signInInBrowser(("username", User), ("password", Password));

			// Same code but a foreign state: the handler must not redeem it, so 60 frames pass
			// without a login.
			UnityHost.RaiseDeepLink(RedirectUri + "?state=someoneelse&code=" + redirect.Split("code=")[1]);
			UnityHost.RunFrames(60);
			Assert.Null(login);

			// The genuine redirect still works afterwards, so the foreign deep link did not end
			// the pending login.
			UnityHost.RaiseDeepLink(redirect);
			Assert.True(Run(() => login != null));

			// logged out and signing in again after that deep link: the new deep link brings the code already used, the server refuses it, the failure is reported and no token is taken
			string firstUrl = UnityHost.LastOpenedUrl;
			handler.Logout();
			NewHandler<ExternalBrowserLoginHandler>().StartLogin(clientInfo);
			// Waits until the new handler has opened a fresh URL, so signInInBrowser signs into
			// the second login page and not the first.
			Assert.True(Run(() => UnityHost.LastOpenedUrl != firstUrl));
			string again = signInInBrowser(("username", User), ("password", Password));
			// Cleared so that the final check counts only tokens taken after the replayed code.
			refreshedTokens.Clear();
			// Keeps the new redirect's state but swaps in the first code, which was already
			// redeemed.
			UnityHost.RaiseDeepLink(again.Split("code=")[0] + "code=" + redirect.Split("code=")[1]);
			Assert.True(Run(() => failures.Count > 0));
			UnityHost.RunFrames(60);
			// Exactly one failure, reported as TokenExpired, and no token refresh.
			Assert.Equal((FailureReason.TokenExpired, 0), (failures.Single(), refreshedTokens.Count));
		}

		[Fact]
		public void ExternalBrowserRegistrationLogsInTheNewUser()
		{
			var handler = NewHandler<ExternalBrowserLoginHandler>();
			// Only Configure comes before StartRegistration here; no StartLogin is called.
			handler.Configure(clientInfo);

			handler.StartRegistration();

			// The registration form also takes a name and an e-mail address; the name comes back
			// as UserInfo.Name.
			string redirect = signInInBrowser(("username", "noor"), ("password", "manen"), ("name", "Noor Bakker"), ("email", "noor@example.org"));
			Assert.Contains("/openid-connect/registrations?", UnityHost.LastOpenedUrl);
			UnityHost.RaiseDeepLink(redirect);
			Assert.True(Run(() => login != null));
			Assert.Equal(("noor", "Noor Bakker"), (login.UserInfo.Username, login.UserInfo.Name));
		}

		[Fact]
		public void ExternalBrowserAccountDeletion()
		{
			addUser("sem");
			var handler = NewHandler<ExternalBrowserLoginHandler>();
			handler.Configure(clientInfo);

			handler.StartAccountDeletion();

			// Deletion ends without a redirect back to the game, so no deep link is raised; the
			// opened URL carries the delete action, and afterwards the account can't get a token.
			Assert.Null(signInInBrowser(("username", "sem"), ("password", "wortel")));
			Assert.EndsWith("&kc_action=delete_account", UnityHost.LastOpenedUrl);
			Assert.False(canSignIn("sem", "wortel"));
		}

		[Fact]
		public void InAppWebViewLogin()
		{
			// Kept so the test can check that the web view leaves the screen orientation as it
			// found it.
			var orientation = Screen.orientation;
			NewHandler<UniWebViewLoginHandler>().StartLogin(clientInfo);

			// No form is submitted here: the web-view host signs in by itself and the handler
			// reads the result.
			Assert.True(Run(() => login != null));
			Assert.Equal("lotte", login.UserInfo.Username);
			Assert.StartsWith(Realm + "/protocol/openid-connect/auth?", UniWebViewHost.LastUrl);
			Assert.Equal(orientation, Screen.orientation);
		}

		[Fact]
		public void InAppWebViewRegistrationAndAccountDeletion()
		{
			// Credentials the web-view host types in: a separate account created by registration
			// and then removed by deletion.
			UniWebViewHost.Username = "jesse";
			UniWebViewHost.Password = "bles";
			var handler = NewHandler<UniWebViewLoginHandler>();
			handler.Configure(clientInfo);

			handler.StartRegistration();
			Assert.True(Run(() => login != null));
			Assert.Equal("jesse", login.UserInfo.Username);
			Assert.Contains("/openid-connect/registrations?", UniWebViewHost.LastUrl);

			handler.StartAccountDeletion();
			// Deletion through the web view ends in a WebviewError failure, yet the account is
			// gone.
			Assert.True(Run(() => failures.Count > 0));
			Assert.EndsWith("&kc_action=delete_account", UniWebViewHost.LastUrl);
			Assert.Equal(FailureReason.WebviewError, failures.Single());
			Assert.False(canSignIn("jesse", "bles"));
		}

		[Fact]
		public void WebViewClosedByTheUserReportsWebviewError()
		{
			// A null username makes the host stop short of signing in, and the handler must report
			// this as WebviewError.
			UniWebViewHost.Username = null;

			NewHandler<UniWebViewLoginHandler>().StartLogin(clientInfo);

			Assert.True(Run(() => failures.Count > 0));
			Assert.Equal(FailureReason.WebviewError, failures.Single());
		}

		[Fact]
		public void AppleSignInFallsBackToTheWebViewWithTheAppleHint()
		{
			// The handler falls back to the web view and adds the Apple identity-provider hint to
			// its URL.
			NewHandler<AppleLoginHandler>().StartLogin(clientInfo);

			Assert.True(Run(() => login != null));
			Assert.EndsWith("&kc_idp_hint=apple", UniWebViewHost.LastUrl);
			Assert.Equal("lotte", login.UserInfo.Username);
		}

		[Fact]
		public void WebGLTokensLogoutAndRefreshErrorFromTheHostPage()
		{
			var handler = NewHandler<WebGLLoginHandler>();
			handler.StartLogin(clientInfo);
			// Waits for the handler's well-known fetch, as logged, before the host page sends
			// anything.
			Assert.True(Run(() => UnityHost.Log.Any(l => l.message == "succesfully retrieved wellknown info")));
			// Local function that takes a token straight from the token endpoint, as the host page
			// would hold one; it is called twice for two tokens.
			string token() => (string)TokenCall(("client_id", ClientId), ("grant_type", "password"), ("username", User), ("password", Password), ("scope", "openid")).body["access_token"];
			string first = token(), second = token();

			// RequireReceiver makes SendMessage raise an error if no component has that method, so
			// the message names are checked too.
			handler.gameObject.SendMessage("OnNewJavascriptTokenReceived", first, SendMessageOptions.RequireReceiver);
			Assert.True(Run(() => login != null));
			// A second token counts as a refresh: it lands in refreshedTokens while
			// login.AccessToken stays at the first.
			handler.gameObject.SendMessage("OnNewJavascriptTokenReceived", second, SendMessageOptions.RequireReceiver);
			// The refresh error is reported as a NetworkError failure; the logout that follows
			// raises one logout, after which the userinfo endpoint rejects the second token with
			// Unauthorized.
			handler.gameObject.SendMessage("OnRefreshTokenError");
			handler.gameObject.SendMessage("OnJavascriptLogout");

			Assert.True(Run(() => logouts == 1 && UserInfoStatus(second) == HttpStatusCode.Unauthorized));
			Assert.Equal(first, login.AccessToken);
			Assert.Equal(new[] { first, second }, refreshedTokens);
			Assert.Equal(FailureReason.NetworkError, failures.Single());
		}
	}
}
