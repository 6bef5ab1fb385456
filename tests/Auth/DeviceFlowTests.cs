/*
 * Drives the device-flow login handler against the backend's realm and checks what the game would
 * see: each code shown through ShowDeviceCodeFunction, the login result, and the reported
 * failures. Each test starts a login that records every shown code, then acts as the user on the
 * verification page or changes the realm's state. Run then waits while the handler's polling
 * reacts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Telrevia.Unity.Auth.LoginHandlers;
using Telrevia.Unity.Auth.LoginHandlers.Device;
using Tests.Support;
using Xunit;

namespace Tests.Auth
{
	/// <summary>Device-flow login (the game's default): the code is shown, a user approves it on the verification page.</summary>
	public class DeviceFlowTests : AuthTestBase, IClassFixture<BackendFixture>
	{
		/// <summary>
		/// Every code the handler asked the game to show, in order. Its count tells how many codes
		/// were issued, and isRetry marks a code that replaces an expired one.
		/// </summary>
		private readonly List<(string uri, string code, bool isRetry)> shown = new List<(string, string, bool)>();

		/// <summary>
		/// xUnit builds a new instance for each test, so these realm settings are put back here
		/// before every test, even if an earlier test changed them.
		/// </summary>
		public DeviceFlowTests(BackendFixture backend) : base(backend)
		{
			realm.Settings.DevicePollInterval = 1;
			realm.Settings.DeviceCodeLifespan = 600;
		}

		private void startDeviceLogin()
		{
			var handler = NewHandler<DeviceFlowLoginHandler>();
			handler.ShowDeviceCodeFunction.AddListener((uri, code, isRetry) => shown.Add((uri, code, isRetry)));
			handler.StartLogin(clientInfo);
			// Waits until the first code has been shown, so callers can read shown[0] straight
			// away.
			Assert.True(Run(() => shown.Count == 1));
		}

		/// <summary>The user on the verification page the game showed: types the code, signs in and answers.</summary>
		private HttpStatusCode verify(string code, string action) =>
			browser.PostAsync(shown.Last().uri, Form(("user_code", code), ("username", User), ("password", Password), ("action", action)))
				.GetAwaiter().GetResult().StatusCode;

		[Fact]
		public void CodeApprovedOnTheVerificationPageLogsIn()
		{
			startDeviceLogin();
			Assert.Equal(Realm + "/device", shown[0].uri);
			Assert.False(shown[0].isRetry);

			// Posts to the uri the game displayed, so this also checks that the shown uri leads to
			// the realm's verification form.
			Assert.Equal(HttpStatusCode.OK, verify(shown[0].code, "approve"));

			// The handler only learns of the approval at its next poll, hence the wait.
			Assert.True(Run(() => login != null));
			Assert.Equal("Lotte de Vries", login.UserInfo.Name);
			Assert.Empty(failures);
		}

		[Fact]
		public void DeniedCodeReportsAccessDenied()
		{
			startDeviceLogin();

			Assert.Equal(HttpStatusCode.OK, verify(shown[0].code, "deny"));

			Assert.True(Run(() => failures.Count > 0));
			// Single also proves that exactly one failure was reported for the denial.
			Assert.Equal(FailureReason.AccessDeniedByUser, failures.Single());
			Assert.Null(login);
		}

		[Fact]
		public void SlowDownMakesThePollingSlowerAndStillLogsIn()
		{
			startDeviceLogin();
			realm.Settings.DevicePollInterval = 2; // the realm asks for slower polling than it first said

			Assert.Equal(HttpStatusCode.OK, verify(shown[0].code, "approve"));

			Assert.True(Run(() => login != null));
			// Only one code was ever shown, so the slower polling did not restart the flow with a
			// new code.
			Assert.Single(shown);
		}

		[Fact]
		public void ExpiredCodeIsReplacedByANewOneShownAsRetry()
		{
			// A short lifespan lets the code expire while the handler is still polling, which
			// forces it to ask for a new one.
			realm.Settings.DeviceCodeLifespan = 2;
			startDeviceLogin();

			Assert.True(Run(() => shown.Count == 2));
			Assert.True(shown[1].isRetry);
			Assert.NotEqual(shown[0].code, shown[1].code);
			realm.Settings.DeviceCodeLifespan = 600;
		}

		[Fact]
		public void RefusedCodeRequestAndUnknownDeviceCodeReportAFailure()
		{
			clientInfo.clientId = "";                 // the realm refuses the code request: no code is shown
			var refused = NewHandler<DeviceFlowLoginHandler>();
			refused.ShowDeviceCodeFunction.AddListener((uri, code, isRetry) => shown.Add((uri, code, isRetry)));
			refused.StartLogin(clientInfo);
			// This uses a wider wait limit than the default, for the refused request to come back
			// as a failure.
			Assert.True(Run(() => failures.Count > 0, 2000));
			// A refused code request is reported as NetworkError, and the game is never asked to
			// show a code.
			Assert.Equal(FailureReason.NetworkError, failures.Single());
			Assert.Empty(shown);

			clientInfo.clientId = ClientId;
			startDeviceLogin();
			lock (realm) realm.DeviceCodes.Clear();   // the realm no longer knows the code being polled
			// The count must exceed one because the first half's failure is still in the list. The
			// next poll with the forgotten code then adds TokenExpired.
			Assert.True(Run(() => failures.Count > 1));
			Assert.Equal(FailureReason.TokenExpired, failures.Last());
			Assert.Null(login);
		}
	}
}
