// Stand-in for UniWebView (the in-app web view plug-in): the customizable OAuth 2.0 code flow with PKCE and state.
// The web view is played by a plain browser: it loads the authorization page, signs in with the credentials
// the host gives in UniWebViewHost (as the user would type them), follows the redirect to redirectUri,
// exchanges the code at the token endpoint and raises the events the real component raises.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using UnityEngine;
using UnityEngine.Events;

/// <summary>Host side of the web view stand-in: what the user types into it, and what it showed last.</summary>
public static class UniWebViewHost
{
	/// <summary>What the user signs in (or registers) with; when null the user closes the web view.</summary>
	public static string Username, Password;
	/// <summary>The last page the web view loaded.</summary>
	public static string LastUrl;
}

[Serializable]
public class UniWebViewAuthenticationFlowCustomizeConfig
{
	public string authorizationEndpoint = "";
	public string tokenEndpoint = "";
}

[Serializable]
public class UniWebViewAuthenticationFlowCustomizeOptional
{
	public string additionalAuthenticationUriQuery = "";
}

/// <summary>A token response of a standard OAuth 2.0 server.</summary>
public class UniWebViewAuthenticationStandardToken
{
	public string AccessToken { get; }
	public string RefreshToken { get; }
	public string Scope { get; }
	public string TokenType { get; }
	public long ExpiresIn { get; }

	public UniWebViewAuthenticationStandardToken(string json)
	{
		var root = JsonDocument.Parse(json).RootElement;
		string get(string key) => root.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
		AccessToken = get("access_token");
		RefreshToken = get("refresh_token");
		Scope = get("scope");
		TokenType = get("token_type");
		ExpiresIn = root.TryGetProperty("expires_in", out var e) && e.ValueKind == JsonValueKind.Number ? e.GetInt64() : 0;
	}
}

public class UniWebViewAuthenticationFlowCustomize : MonoBehaviour
{
	/// <summary>Error codes of the flow (HTTP status codes are passed on as they are).</summary>
	public const long ErrorNetwork = -1001, ErrorStateMismatch = -1002, ErrorUserCancelled = -1004;

	public UniWebViewAuthenticationFlowCustomizeConfig config = new UniWebViewAuthenticationFlowCustomizeConfig();
	public string clientId = "";
	public string redirectUri = "";
	public string scope = "";
	public UniWebViewAuthenticationFlowCustomizeOptional optional = new UniWebViewAuthenticationFlowCustomizeOptional();

	public UnityEvent<UniWebViewAuthenticationStandardToken> OnAuthenticationFinished = new UnityEvent<UniWebViewAuthenticationStandardToken>();
	public UnityEvent<long, string> OnAuthenticationErrored = new UnityEvent<long, string>();
	public UnityEvent<UniWebViewAuthenticationStandardToken> OnRefreshTokenFinished = new UnityEvent<UniWebViewAuthenticationStandardToken>();
	public UnityEvent<long, string> OnRefreshTokenErrored = new UnityEvent<long, string>();

	private static readonly HttpClient browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });

	public void StartAuthenticationFlow() => do_Authenticate();

	public void StartRefreshTokenFlow(string refreshToken) => do_Refresh(refreshToken);

	/// <summary>Only loopback addresses can be reached here; another host fails as it would offline.</summary>
	private static bool get_IsLoopback(string url) => Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.IsLoopback;

	private static string get_Random(int bytes) => Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

	private async void do_Authenticate()
	{
		string verifier = get_Random(48), state = get_Random(16);
		string challenge = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		string url = config.authorizationEndpoint + "?response_type=code&client_id=" + Uri.EscapeDataString(clientId)
			+ "&redirect_uri=" + Uri.EscapeDataString(redirectUri) + "&scope=" + Uri.EscapeDataString(scope ?? "")
			+ "&state=" + state + "&code_challenge=" + challenge + "&code_challenge_method=S256"
			+ (string.IsNullOrEmpty(optional?.additionalAuthenticationUriQuery) ? "" : "&" + optional.additionalAuthenticationUriQuery);
		if (!get_IsLoopback(url) || !get_IsLoopback(config.tokenEndpoint))
		{
			OnAuthenticationErrored.Invoke(ErrorNetwork, "Cannot connect to destination host");
			return;
		}
		try
		{
			UniWebViewHost.LastUrl = url;
			var page = await browser.GetAsync(url);
			if (!page.IsSuccessStatusCode)
			{
				OnAuthenticationErrored.Invoke((long)page.StatusCode, await page.Content.ReadAsStringAsync());
				return;
			}
			if (UniWebViewHost.Username == null)
			{
				OnAuthenticationErrored.Invoke(ErrorUserCancelled, "The user closed the web view.");
				return;
			}
			var signIn = await browser.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string, string>
			{
				["username"] = UniWebViewHost.Username, ["password"] = UniWebViewHost.Password ?? "",
			}));
			string location = signIn.Headers.Location?.OriginalString;
			if (location == null || !location.StartsWith(redirectUri, StringComparison.Ordinal))
			{
				// sign-in did not finish (wrong password, a message page...): the user closes the web view
				OnAuthenticationErrored.Invoke(ErrorUserCancelled, "The user closed the web view.");
				return;
			}
			var query = get_Query(location);
			if (!query.TryGetValue("state", out var returnedState) || returnedState != state)
			{
				OnAuthenticationErrored.Invoke(ErrorStateMismatch, "The state in the redirect does not match.");
				return;
			}
			if (!query.TryGetValue("code", out var code))
			{
				OnAuthenticationErrored.Invoke(ErrorUserCancelled, query.TryGetValue("error", out var error) ? error : "No code in the redirect.");
				return;
			}
			var tokenResponse = await browser.PostAsync(config.tokenEndpoint, new FormUrlEncodedContent(new Dictionary<string, string>
			{
				["grant_type"] = "authorization_code", ["code"] = code, ["client_id"] = clientId, ["redirect_uri"] = redirectUri, ["code_verifier"] = verifier,
			}));
			string body = await tokenResponse.Content.ReadAsStringAsync();
			if (tokenResponse.IsSuccessStatusCode)
				OnAuthenticationFinished.Invoke(new UniWebViewAuthenticationStandardToken(body));
			else
				OnAuthenticationErrored.Invoke((long)tokenResponse.StatusCode, body);
		}
		catch (HttpRequestException ex)
		{
			OnAuthenticationErrored.Invoke(ErrorNetwork, ex.Message);
		}
	}

	private async void do_Refresh(string refreshToken)
	{
		if (!get_IsLoopback(config.tokenEndpoint))
		{
			OnRefreshTokenErrored.Invoke(ErrorNetwork, "Cannot connect to destination host");
			return;
		}
		try
		{
			var response = await browser.PostAsync(config.tokenEndpoint, new FormUrlEncodedContent(new Dictionary<string, string>
			{
				["grant_type"] = "refresh_token", ["refresh_token"] = refreshToken, ["client_id"] = clientId,
			}));
			string body = await response.Content.ReadAsStringAsync();
			if (response.IsSuccessStatusCode)
				OnRefreshTokenFinished.Invoke(new UniWebViewAuthenticationStandardToken(body));
			else
				OnRefreshTokenErrored.Invoke((long)response.StatusCode, body);
		}
		catch (HttpRequestException ex)
		{
			OnRefreshTokenErrored.Invoke(ErrorNetwork, ex.Message);
		}
	}

	private static Dictionary<string, string> get_Query(string url)
	{
		var result = new Dictionary<string, string>();
		int q = url.IndexOf('?');
		if (q < 0)
			return result;
		foreach (var pair in url.Substring(q + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			int eq = pair.IndexOf('=');
			result[Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
		}
		return result;
	}
}
