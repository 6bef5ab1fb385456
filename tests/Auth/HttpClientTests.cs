/*
 * Calls AsyncHttpClient.Instance directly against the backend's realm and checks the result
 * objects it returns. It covers a call that works, a call the server refuses, a call to a closed
 * port and a call to an unknown path. A last test points SubscriptionApi at the backend through
 * its private baseUrl field and checks that every kind of licence claim comes back refused. The
 * wait helper runs the host until an Awaitable completes, so each call has finished before its
 * assertions run.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Telrevia.Unity.Auth.HttpClient;
using Telrevia.Unity.Auth.Models;
using Telrevia.Unity.Auth.Subscriptions;
using Tests.Support;
using UnityEngine;
using Xunit;

namespace Tests.Auth
{
	/// <summary>AsyncHttpClient's calls and error results, and SubscriptionApi's licence claims.</summary>
	public class HttpClientTests : AuthTestBase, IClassFixture<BackendFixture>
	{
		public HttpClientTests(BackendFixture backend) : base(backend) { }

		/// <summary>
		/// Fails the test if the call has not completed within the limit, and only then reads its
		/// result.
		/// </summary>
		private static T wait<T>(Awaitable<T> call)
		{
			Assert.True(Run(() => call.IsCompleted, 5000));
			return call.GetAwaiter().GetResult();
		}

		/// <summary>
		/// Builds the password-grant form for the token endpoint. Only the password varies, so the
		/// same form gives both a working login and a refused one.
		/// </summary>
		private static WWWForm passwordForm(string password)
		{
			var form = new WWWForm();
			form.AddField("grant_type", "password");
			form.AddField("client_id", ClientId);
			form.AddField("username", User);
			form.AddField("password", password);
			form.AddField("scope", "openid");
			return form;
		}

		/// <summary>
		/// Also compared with the discovery document, which must advertise this same endpoint.
		/// </summary>
		private string tokenEndpoint => Realm + "/protocol/openid-connect/token";

		[Fact]
		public void CallsGiveTheirResults()
		{
			var http = AsyncHttpClient.Instance;

			// The calls are chained: discovery gives the user-info endpoint, and the token call
			// gives the access token that is sent to it.
			var wellKnown = wait(http.Get<WellKnownModel>(Realm + "/.well-known/openid-configuration"));
			var token = wait(http.PostFormData<AccessTokenResponseModel>(tokenEndpoint, passwordForm(Password)));
			// The untyped Get returns the raw body as a string, so the test searches it for the
			// name field.
			string userInfo = wait(http.Get(wellKnown.Result.UserInfoEndpoint, token.Result.AccessToken));

			Assert.True(wellKnown.Success);
			Assert.Equal(200, wellKnown.StatusCode);
			Assert.Equal(tokenEndpoint, wellKnown.Result.TokenEndpoint);
			Assert.True(token.Success);
			Assert.Equal((300L, "Bearer"), (token.Result.ExpiresIn, token.Result.TokenType));
			Assert.False(string.IsNullOrEmpty(token.Result.RefreshToken));
			Assert.Contains("\"name\":\"Lotte de Vries\"", userInfo);
		}

		[Fact]
		public void FailedCallsGiveFailedResults()
		{
			var http = AsyncHttpClient.Instance;
			// Binding port 0 lets the OS pick a free port. Stopping the listener leaves nothing
			// listening there, so the connection is refused.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			string offline = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/token";
			listener.Stop();

			// A wrong password gets a 401, yet its body still parses into the model's Error and
			// ErrorDescription fields.
			var refused = wait(http.PostFormData<AccessTokenResponseModel>(tokenEndpoint, passwordForm("hooi")));
			var noServer = wait(http.PostFormData<AccessTokenResponseModel>(offline, passwordForm(Password)));
			var notFound = wait(http.Get<WellKnownModel>(Realm + "/nothing-here"));

			Assert.Equal((false, 401L, "invalid_grant"), (refused.Success, refused.StatusCode, refused.Result.Error));
			Assert.Equal("Invalid user credentials", refused.Result.ErrorDescription);
			// With no server there is no body, but Result is still given, with a null access
			// token.
			Assert.False(noServer.Success);
			Assert.Null(noServer.Result.AccessToken);
			Assert.False(notFound.Success);
		}

		[Fact]
		public void LicenceClaimsAreRefused()
		{
			var api = new GameObject("SubscriptionApi").AddComponent<SubscriptionApi>();
			// baseUrl is a private instance field, so reflection is used to point it at the test
			// backend.
			typeof(SubscriptionApi).GetField("baseUrl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(api, backend.Url);

			// One claim of each kind: a user licence and a group licence for each of the Apple,
			// Android and test stores.
			var claims = new[]
			{
				wait(api.ClaimAppleUserLicense("bridge-token", "1000000123", "receipt")),
				wait(api.ClaimAndroidUserLicense("bridge-token", "purchase", "stablesuccess.school", "com.seltavel.stablesuccess")),
				wait(api.ClaimTestUserLicense("bridge-token", "order-1", "stablesuccess.school")),
				wait(api.ClaimAppleGroupLicense("bridge-token", "grp-1a", "1000000123", "receipt")),
				wait(api.ClaimAndroidGroupLicense("bridge-token", "grp-1a", "purchase", "stablesuccess.school", "com.seltavel.stablesuccess")),
				wait(api.ClaimTestGroupLicense("bridge-token", "grp-1a", "order-1", "stablesuccess.school")),
			};

			// Each result deconstructs into a success flag, the raw status body and the licences.
			foreach (var (success, status, licenses) in claims)
			{
				Assert.False(success);
				Assert.Contains("\"LicenseState\":\"Refused\"", status);
				Assert.Null(licenses);
			}
		}
	}
}
