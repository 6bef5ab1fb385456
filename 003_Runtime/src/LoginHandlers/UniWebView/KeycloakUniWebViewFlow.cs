/*
 * Extends the customizable UniWebView authentication flow with a settable Keycloak action that
 * defaults to Login.
 */
using static System.String;

namespace Telrevia.Unity.Auth.LoginHandlers.UniWebView
{
	public class KeycloakUniWebViewFlow : UniWebViewAuthenticationFlowCustomize
	{
		public enum KeycloakAction
		{
			Register,
			Login,
			DeleteAccount
		}

		public KeycloakAction Action { get; set; } = KeycloakAction.Login;
	}
}
