/*
 * Runs the password-grant handler against the backend realm, with the test standing in for the
 * game's login form. The form listener keeps the submit callback, whether the form was a retry,
 * and how often it was shown. Beyond password entry, the tests check the behaviour every handler
 * shares: the refresh token kept in PlayerPrefs under a hashed key, silent login with it on the
 * next start, and a refresh before the access token expires. They also check that logout revokes
 * both tokens, and which failure reason is given for a revoked token, a scope without openid and
 * an unreachable server.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Telrevia.Unity.Auth.LoginHandlers;
using Telrevia.Unity.Auth.LoginHandlers.Password;
using Tests.Support;
using UnityEngine;
using Xunit;

namespace Tests.Auth
{
	/// <summary>Password login and what every handler shares: stored refresh token, refresh loop, logout, failures.</summary>
	public class PasswordLoginTests : AuthTestBase, IClassFixture<BackendFixture>
	{
		/// <summary>
		/// The callback the handler gave to the form. It stays null until the form is shown, so
		/// tests use it to tell whether the form appeared at all.
		/// </summary>
		private PasswordGrantLoginHandler.LoginSubmittedCallback submit;
		/// <summary>
		/// Stays null until the form is shown.
		/// </summary>
		private bool? formIsRetry;
		private int formsShown;

		public PasswordLoginTests(BackendFixture backend) : base(backend) { }

		private PasswordGrantLoginHandler startPasswordLogin()
		{
			var handler = NewHandler<PasswordGrantLoginHandler>();
			// Each showing replaces the stored callback and bumps the counter, so a retry form's
			// callback is the one used afterwards.
			handler.ShowLoginFormFunction.AddListener((callback, isRetry) => { submit = callback; formIsRetry = isRetry; formsShown++; });
			handler.StartLogin(clientInfo);
			return handler;
		}

		/// <summary>
		/// Performs a full form login and returns the handler, so tests can log out with it or
		/// destroy it.
		/// </summary>
		private PasswordGrantLoginHandler logIn(string user = User, string password = Password)
		{
			var handler = startPasswordLogin();
			Assert.True(Run(() => submit != null));
			submit(user, password, null);
			Assert.True(Run(() => login != null));
			return handler;
		}

		private string storedRefreshToken()
		{
			// The key is the base64 of SHA-256 over the device id, the client id and a fixed
			// suffix, joined by underscores. GetString gives an empty string for a missing key,
			// which the revoke and logout tests rely on.
			var key = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier + "_" + ClientId + "_refreshtoken")));
			return PlayerPrefs.GetString(key);
		}

		[Fact]
		public void RightPasswordLogsInWithUserInfoAndStoresTheRefreshTokenEncrypted()
		{
			logIn();

			// The first form shown is not a retry.
			Assert.False(formIsRetry);
			Assert.False(string.IsNullOrEmpty(login.AccessToken));
			// The first token reported as refreshed is the login's own access token.
			Assert.Equal(login.AccessToken, refreshedTokens.Single());
			var info = login.UserInfo;
			Assert.Equal(("6f1c2a4e-1b7d-4c1e-9a3b-0a1e5c7d9b01", "Lotte de Vries", "lotte", "lotte@manegecollege.example"), (info.Sub, info.Name, info.Username, info.Email));
			Assert.Equal("Manege College", info.Organisations[0].Name);
			Assert.Equal("Klas 1A", info.UserGroups[0].Name);
			Assert.Equal(new DateTime(2027, 7, 31), info.Licenses[0].LicensedUntil.Date);
			string stored = storedRefreshToken();
			// The stored value contains the '||' separator and matches none of the refresh tokens
			// the realm issued, so PlayerPrefs does not hold the raw token.
			Assert.Contains("||", stored);
			Assert.DoesNotContain(stored, realm.RefreshTokens.Keys);
		}

		[Fact]
		public void WrongPasswordShowsTheFormAgainAsRetry()
		{
			startPasswordLogin();
			Assert.True(Run(() => submit != null));
			submit(User, "hooi", null);

			// A refused password shows the form a second time with isRetry set, and the new
			// callback accepts the right password.
			Assert.True(Run(() => formsShown == 2));
			Assert.True(formIsRetry);
			Assert.Null(login);
			submit(User, Password, null);
			Assert.True(Run(() => login != null));
		}

		[Fact]
		public void NextStartLogsInSilentlyWithTheStoredRefreshToken()
		{
			// Destroying the handler's object and running frames ends the first session, while the
			// stored refresh token stays behind.
			UnityEngine.Object.Destroy(logIn().gameObject);
			UnityHost.RunFrames();
			// Cleared so the assertions below only see what the second start does.
			login = null;
			submit = null;

			startPasswordLogin();

			Assert.True(Run(() => login != null));
			// The form was never shown, because the stored refresh token was enough to log in.
			Assert.Null(submit);
			Assert.Equal("lotte", login.UserInfo.Username);
		}

		[Fact]
		public void TokenIsRefreshedBeforeItExpires()
		{
			// A short lifespan brings the refresh inside the wait. The finally block sets it back
			// for the tests that follow.
			realm.Settings.AccessTokenLifespan = 45;
			try
			{
				logIn();
				float loggedInAt = Time.time;

				Assert.True(Run(() => refreshedTokens.Count == 2, 5000));
				// The refresh must come between 29 and 45 seconds of game time after login, that
				// is, before the 45-second token runs out.
				Assert.InRange(Time.time - loggedInAt, 29f, 45f);
				Assert.NotEqual(refreshedTokens[0], refreshedTokens[1]);
				// The refreshed token is accepted at the user-info endpoint.
				Assert.Equal(HttpStatusCode.OK, UserInfoStatus(refreshedTokens[1]));
			}
			finally
			{
				realm.Settings.AccessTokenLifespan = 300;
			}
		}

		[Fact]
		public void RevokedRefreshTokenGivesTokenExpiredAndClearsTheStoredToken()
		{
			UnityEngine.Object.Destroy(logIn().gameObject);
			UnityHost.RunFrames();
			lock (realm)
				realm.RefreshTokens.Clear(); // revoked by the realm's administrator
			login = null;
			submit = null;

			startPasswordLogin();

			Assert.True(Run(() => submit != null));
			// The failed silent login falls back to the form, reports TokenExpired exactly once,
			// and empties the stored token.
			Assert.Equal(FailureReason.TokenExpired, failures.Single());
			Assert.Equal("", storedRefreshToken());
			Assert.Null(login);
		}

		[Fact]
		public void LogoutRevokesBothTokensAndForgetsTheStoredOne()
		{
			// The refresh token issued by this login is the only key this login adds to the
			// realm's table.
			var before = realm.RefreshTokens.Keys.ToList();
			var handler = logIn();
			string refreshToken = realm.RefreshTokens.Keys.Except(before).Single();

			handler.Logout();

			// All three conditions must hold together: one logout reported, the refresh token
			// removed, and the access token no longer readable. The realm is locked while its
			// tables are read.
			Assert.True(Run(() => { lock (realm) return logouts == 1 && !realm.RefreshTokens.ContainsKey(refreshToken) && realm.ReadAccessToken(login.AccessToken) == null; }));
			Assert.Equal(HttpStatusCode.Unauthorized, UserInfoStatus(login.AccessToken));
			// The revoked refresh token is refused with invalid_grant at the token endpoint.
			Assert.Equal("invalid_grant", (string)TokenCall(("client_id", ClientId), ("grant_type", "refresh_token"), ("refresh_token", refreshToken)).body["error"]);
			Assert.Equal("", storedRefreshToken());
		}

		[Fact]
		public void LogoutWhenNobodyLoggedInOnlyReportsTheLogout()
		{
			// Configure without StartLogin leaves no token, yet Logout still reports one logout.
			var handler = NewHandler<PasswordGrantLoginHandler>();
			handler.Configure(clientInfo);

			handler.Logout();

			Assert.True(Run(() => logouts == 1));
		}

		[Fact]
		public void ScopeWithoutOpenidFailsAtUserInfo()
		{
			// Without openid in the scope, the login fails at the user-info step, and that failure
			// is reported as NetworkError.
			clientInfo.Scope = "profile email";

			logIn_expectingFailure();

			Assert.Equal(FailureReason.NetworkError, failures.Single());
			Assert.Null(login);
		}

		private void logIn_expectingFailure()
		{
			startPasswordLogin();
			Assert.True(Run(() => submit != null));
			submit(User, Password, null);
			Assert.True(Run(() => failures.Count > 0));
		}

		[Fact]
		public void OfflineServerGivesNetworkError()
		{
			// Takes a free port and then closes it, so the realm url points at a port where
			// nothing listens.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			clientInfo.baseUrl = $"http://127.0.0.1:{port}/realms/telrevia";

			startPasswordLogin();

			Assert.True(Run(() => failures.Count > 0, 5000));
			Assert.Equal(FailureReason.NetworkError, failures.Single());
			// No form is shown when the realm cannot be reached.
			Assert.Null(submit);
		}
	}
}
