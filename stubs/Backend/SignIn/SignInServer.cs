// Backend stand-in, sign-in part: a plain stand-in for the Keycloak realm the game logs into
// (discovery, login and registration pages, token endpoint, device flow, userinfo, revocation) and the licence bridge.
// Any realm name works: {url}/realms/<realm>. Users come from seed/users.json.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
	public static class SignInServer
	{
		private const string oidc = "/realms/{realm}/protocol/openid-connect";
		private static readonly ConcurrentDictionary<string, SignInRealm> realms = new ConcurrentDictionary<string, SignInRealm>();

		/// <summary>The realm served at this base url (for the DataCraft part: who owns an access token; for a host: realm settings).</summary>
		public static SignInRealm RealmOf(string baseUrl) => realms[baseUrl.TrimEnd('/')];

		public static void Map(WebApplication app, string baseUrl, string dataFolder)
		{
			// A single realm built from the seed users serves whatever realm name the path
			// carries, so all realm names share users, codes and tokens; Keycloak keeps each realm
			// apart and answers 404 for a realm that is not defined.
			var realm = new SignInRealm(Path.Combine(AppContext.BaseDirectory, "seed", "users.json"));
			realms[baseUrl.TrimEnd('/')] = realm;

			app.MapGet("/realms/{realm}/.well-known/openid-configuration", (HttpContext ctx) =>
			{
				string issuer = issuerOf(ctx), p = issuer + "/protocol/openid-connect";
				// This discovery document has no jwks_uri, unlike Keycloak's, which always gives
				// one for fetching the keys that check token signatures.
				return Results.Json(new JsonObject
				{
					["issuer"] = issuer,
					["authorization_endpoint"] = p + "/auth",
					["token_endpoint"] = p + "/token",
					["introspection_endpoint"] = p + "/token/introspect",
					["userinfo_endpoint"] = p + "/userinfo",
					["end_session_endpoint"] = p + "/logout",
					["device_authorization_endpoint"] = p + "/auth/device",
					["revocation_endpoint"] = p + "/revoke",
					["grant_types_supported"] = new JsonArray("authorization_code", "refresh_token", "password",
						"urn:ietf:params:oauth:grant-type:device_code", "urn:ietf:params:oauth:grant-type:token-exchange"),
					["code_challenge_methods_supported"] = new JsonArray("plain", "S256"),
				});
			});

			app.MapMethods(oidc + "/auth", new[] { "GET", "POST" }, handler(ctx => authorize(ctx, realm, false)));
			app.MapMethods(oidc + "/registrations", new[] { "GET", "POST" }, handler(ctx => authorize(ctx, realm, true)));
			app.MapPost(oidc + "/token", handler(ctx => token(ctx, realm)));
			app.MapPost(oidc + "/auth/device", handler(ctx => deviceAuthorization(ctx, realm)));
			app.MapMethods("/realms/{realm}/device", new[] { "GET", "POST" }, handler(ctx => verifyDevice(ctx, realm)));
			app.MapMethods(oidc + "/userinfo", new[] { "GET", "POST" }, (HttpContext ctx) => userInfo(ctx, realm));
			app.MapPost(oidc + "/revoke", handler(ctx => revoke(ctx, realm)));
			LicenceBridge.Map(app);
		}

		/// <summary>Gives a handler the Delegate form, so its result is written as the response.</summary>
		private static Delegate handler(Func<HttpContext, Task<IResult>> f) => f;

		private static string issuerOf(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}/realms/{ctx.Request.RouteValues["realm"]}";

		private static IResult error(int status, string code, string description) =>
			Results.Json(new JsonObject { ["error"] = code, ["error_description"] = description }, statusCode: status);

		private static async Task<IFormCollection> formOf(HttpContext ctx) =>
			ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;

		/// <summary>A request parameter from the query or the posted form.</summary>
		private static string param(HttpContext ctx, IFormCollection form, string name)
		{
			string v = form[name];
			return string.IsNullOrEmpty(v) ? (string)ctx.Request.Query[name] : v;
		}

		#region authorization and registration pages
		private static async Task<IResult> authorize(HttpContext ctx, SignInRealm realm, bool register)
		{
			var form = await formOf(ctx);
			var q = ctx.Request.Query;
			string clientId = q["client_id"], redirectUri = q["redirect_uri"], method = q["code_challenge_method"];
			// Any client_id and redirect_uri are accepted here; Keycloak rejects a client it does
			// not know and a redirect_uri not registered for that client.
			if (q["response_type"] != "code" || string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(redirectUri))
				return SignInPages.Message(400, "Invalid request", "response_type=code, client_id and redirect_uri are required.");
			if (!string.IsNullOrEmpty(q["code_challenge"]) && method != "S256" && method != "plain")
				return SignInPages.Message(400, "Invalid request", "Invalid parameter: code_challenge_method");

			bool deleteAccount = q["kc_action"] == "delete_account";
			string title = register ? "Register" : deleteAccount ? "Delete account" : "Sign in" + (string.IsNullOrEmpty(q["kc_idp_hint"]) ? "" : $" (with {q["kc_idp_hint"]})");
			if (!HttpMethods.IsPost(ctx.Request.Method))
				return SignInPages.LoginForm(title, register, null);

			string username = form["username"], password = form["password"];
			SignInUser user;
			lock (realm)
			{
				if (register)
				{
					if (string.IsNullOrWhiteSpace(username) || string.IsNullOrEmpty(password))
						return SignInPages.LoginForm(title, true, "Please specify username and password.");
					if (realm.Users.Any(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase)))
						return SignInPages.LoginForm(title, true, "Username already exists.");
					user = realm.AddUser(Guid.NewGuid().ToString(), username.Trim(), password, new JsonObject
					{
						["name"] = (string)form["name"] ?? "", ["email"] = (string)form["email"] ?? "", ["GlobalAdmin"] = false,
						["Organisations"] = new JsonArray(), ["Groups"] = new JsonArray(), ["Licenses"] = new JsonArray(), ["licensedUntil"] = "",
					});
				}
				else
				{
					user = realm.CheckPassword(username, password);
					if (user == null)
						return SignInPages.LoginForm(title, false, "Invalid username or password.");
				}
				if (deleteAccount)
				{
					realm.Users.Remove(user);
					foreach (var rt in realm.RefreshTokens.Where(r => r.Value.Sub == user.Sub).ToList())
						realm.RefreshTokens.Remove(rt.Key);
					return SignInPages.Message(200, "Account deleted", "Your account has been deleted.");
				}
				string code = SignInRealm.NewSecret(), sessionState = Guid.NewGuid().ToString();
				realm.AuthCodes[code] = new SignInRealm.AuthCode
				{
					ClientId = clientId, RedirectUri = redirectUri, Challenge = q["code_challenge"], Method = string.IsNullOrEmpty(method) ? "plain" : method,
					Scope = q["scope"], Sub = user.Sub, SessionState = sessionState, Expires = DateTime.UtcNow.AddSeconds(realm.Settings.AuthorizationCodeLifespan),
				};
				string location = redirectUri + (redirectUri.Contains('?') ? "&" : "?")
					+ (string.IsNullOrEmpty(q["state"]) ? "" : "state=" + Uri.EscapeDataString(q["state"]) + "&")
					+ "session_state=" + sessionState + "&iss=" + Uri.EscapeDataString(issuerOf(ctx)) + "&code=" + code;
				return Results.Redirect(location);
			}
		}
		#endregion

		#region token endpoint
		private static async Task<IResult> token(HttpContext ctx, SignInRealm realm)
		{
			var form = await formOf(ctx);
			string clientId = form["client_id"], grant = form["grant_type"];
			// Only a non-empty client_id is required, with no client secret checked and no check
			// that the client exists; Keycloak authenticates confidential clients and refuses
			// unknown ones.
			if (string.IsNullOrEmpty(clientId))
				return error(401, "unauthorized_client", "Missing client_id");
			string issuer = issuerOf(ctx);
			var now = DateTime.UtcNow;
			lock (realm)
			{
				switch (grant)
				{
					case "password":
					{
						var user = realm.CheckPassword(form["username"], form["password"]);
						if (user == null)
							return error(401, "invalid_grant", "Invalid user credentials");
						return Results.Json(realm.IssueTokens(issuer, user, clientId, form["scope"], Guid.NewGuid().ToString()));
					}
					case "refresh_token":
					{
						string refreshToken = form["refresh_token"];
						if (string.IsNullOrEmpty(refreshToken) || !realm.RefreshTokens.TryGetValue(refreshToken, out var rt))
							return error(400, "invalid_grant", "Invalid refresh token");
						var user = realm.FindUser(rt.Sub);
						if (rt.Expires < now || user == null)
						{
							realm.RefreshTokens.Remove(refreshToken);
							return error(400, "invalid_grant", "Token is not active");
						}
						if (rt.ClientId != clientId)
							return error(400, "invalid_grant", "Invalid refresh token. Token client and authorized client don't match");
						return Results.Json(realm.IssueTokens(issuer, user, clientId, rt.Scope, rt.SessionState));
					}
					case "authorization_code":
					{
						string code = form["code"];
						if (string.IsNullOrEmpty(code) || !realm.AuthCodes.Remove(code, out var ac) || ac.Expires < now)
							return error(400, "invalid_grant", "Code not valid");
						if (ac.ClientId != clientId || ac.RedirectUri != form["redirect_uri"])
							return error(400, "invalid_grant", "Incorrect redirect_uri or client");
						if (!string.IsNullOrEmpty(ac.Challenge))
						{
							string verifier = (string)form["code_verifier"] ?? "";
							string derived = ac.Method == "S256" ? SignInRealm.Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))) : verifier;
							// Only the minimum length of 43 is checked; Keycloak also rejects a
							// verifier longer than 128 characters or holding characters outside
							// the unreserved set.
							if (verifier.Length < 43 || derived != ac.Challenge)
								return error(400, "invalid_grant", "PKCE verification failed: Invalid code verifier");
						}
						var user = realm.FindUser(ac.Sub);
						if (user == null)
							return error(400, "invalid_grant", "User not found");
						return Results.Json(realm.IssueTokens(issuer, user, clientId, ac.Scope, ac.SessionState));
					}
					case "urn:ietf:params:oauth:grant-type:device_code":
					{
						string deviceCode = form["device_code"];
						if (string.IsNullOrEmpty(deviceCode) || !realm.DeviceCodes.TryGetValue(deviceCode, out var dc) || dc.ClientId != clientId)
							return error(400, "invalid_grant", "Device code not valid");
						if (dc.Expires < now)
						{
							realm.DeviceCodes.Remove(deviceCode);
							return error(400, "expired_token", "Device code is expired");
						}
						if (dc.Status == "denied")
						{
							realm.DeviceCodes.Remove(deviceCode);
							return error(400, "access_denied", "The end user denied the authorization request");
						}
						bool tooSoon = (now - dc.LastPoll).TotalSeconds < realm.Settings.DevicePollInterval;
						dc.LastPoll = now;
						if (tooSoon)
							return error(400, "slow_down", "Slow down");
						if (dc.Status != "approved")
							return error(400, "authorization_pending", "The authorization request is still pending");
						realm.DeviceCodes.Remove(deviceCode);
						return Results.Json(realm.IssueTokens(issuer, realm.FindUser(dc.Sub), clientId, dc.Scope, Guid.NewGuid().ToString()));
					}
					case "urn:ietf:params:oauth:grant-type:token-exchange":
					{
						if (!string.IsNullOrEmpty(form["subject_issuer"]))
							return error(400, "invalid_token", $"Identity provider '{form["subject_issuer"]}' is not available in this realm");
						var claims = realm.ReadAccessToken(form["subject_token"]);
						if (claims == null || form["subject_token_type"] != "urn:ietf:params:oauth:token-type:access_token")
							return error(400, "invalid_token", "Invalid token");
						string scope = string.IsNullOrEmpty(form["scope"]) ? (string)claims["scope"] : form["scope"];
						var tokens = realm.IssueTokens(issuer, realm.FindUser((string)claims["sub"]), clientId, scope, (string)claims["sid"]);
						tokens["issued_token_type"] = "urn:ietf:params:oauth:token-type:refresh_token";
						return Results.Json(tokens);
					}
					default:
						return error(400, "unsupported_grant_type", "Unsupported grant_type");
				}
			}
		}
		#endregion

		#region device flow
		private static async Task<IResult> deviceAuthorization(HttpContext ctx, SignInRealm realm)
		{
			var form = await formOf(ctx);
			if (string.IsNullOrEmpty(form["client_id"]))
				return error(401, "invalid_client", "Missing client_id");
			var dc = new SignInRealm.DeviceCode
			{
				DeviceCodeValue = SignInRealm.NewSecret(), UserCode = SignInRealm.NewUserCode(), ClientId = form["client_id"], Scope = form["scope"],
				Expires = DateTime.UtcNow.AddSeconds(realm.Settings.DeviceCodeLifespan),
			};
			lock (realm)
				realm.DeviceCodes[dc.DeviceCodeValue] = dc;
			string verificationUri = $"{issuerOf(ctx)}/device";
			return Results.Json(new JsonObject
			{
				["device_code"] = dc.DeviceCodeValue, ["user_code"] = dc.UserCode, ["verification_uri"] = verificationUri,
				["verification_uri_complete"] = verificationUri + "?user_code=" + dc.UserCode,
				["expires_in"] = realm.Settings.DeviceCodeLifespan, ["interval"] = realm.Settings.DevicePollInterval,
			});
		}

		/// <summary>The verification page: a user types the code shown by the game, signs in and approves or denies.</summary>
		private static async Task<IResult> verifyDevice(HttpContext ctx, SignInRealm realm)
		{
			var form = await formOf(ctx);
			string userCode = (param(ctx, form, "user_code") ?? "").Trim().ToUpperInvariant();
			if (!HttpMethods.IsPost(ctx.Request.Method))
				return SignInPages.DeviceForm(userCode, null);
			if (userCode.Length == 8)
				userCode = userCode.Insert(4, "-");
			lock (realm)
			{
				var dc = realm.DeviceCodes.Values.FirstOrDefault(d => d.UserCode == userCode);
				if (dc == null || dc.Expires < DateTime.UtcNow || dc.Status != "pending")
					return SignInPages.DeviceForm(userCode, "Invalid or expired code.", 400);
				var user = realm.CheckPassword(form["username"], form["password"]);
				if (user == null)
					return SignInPages.DeviceForm(userCode, "Invalid username or password.", 401);
				bool approve = form["action"] != "deny";
				dc.Status = approve ? "approved" : "denied";
				dc.Sub = user.Sub;
				return SignInPages.Message(200, approve ? "Device login successful" : "Access denied",
					approve ? "You may close this page and go back to your device." : "The device was not signed in.");
			}
		}
		#endregion

		#region userinfo and revocation
		private static IResult userInfo(HttpContext ctx, SignInRealm realm)
		{
			string auth = ctx.Request.Headers.Authorization;
			string accessToken = auth != null && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : null;
			lock (realm)
			{
				var claims = realm.ReadAccessToken(accessToken);
				if (claims == null)
					return error(401, "invalid_token", "Token verification failed");
				if (!((string)claims["scope"] ?? "").Split(' ').Contains("openid"))
					return error(403, "insufficient_scope", "Missing openid scope");
				return Results.Json(realm.FindUser((string)claims["sub"]).Profile);
			}
		}

		private static async Task<IResult> revoke(HttpContext ctx, SignInRealm realm)
		{
			var form = await formOf(ctx);
			string token = form["token"];
			if (string.IsNullOrEmpty(form["client_id"]))
				return error(401, "invalid_client", "Missing client_id");
			if (string.IsNullOrEmpty(token))
				return error(400, "invalid_request", "Token not provided");
			lock (realm)
			{
				if (realm.RefreshTokens.TryGetValue(token, out var rt) && rt.ClientId == form["client_id"])
					realm.RefreshTokens.Remove(token);
				var claims = realm.ReadAccessToken(token);
				if (claims != null && (string)claims["azp"] == form["client_id"])
					realm.RevokedAccessTokens.Add((string)claims["jti"]);
			}
			return Results.Ok();
		}
		#endregion
	}
}
