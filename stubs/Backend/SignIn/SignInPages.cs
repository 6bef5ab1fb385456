// Backend stand-in, sign-in part: the plain HTML pages of the Keycloak stand-in (login, registration, device verification).
using System.Net;
using Microsoft.AspNetCore.Http;

namespace Backend
{
	internal static class SignInPages
	{
		private static IResult page(int status, string title, string body) => Results.Content(
			$"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{enc(title)}</title></head><body><h1>{enc(title)}</h1>{body}</body></html>",
			"text/html; charset=utf-8", null, status);

		private static string enc(string s) => WebUtility.HtmlEncode(s ?? "");

		private static string errorLine(string error) => error == null ? "" : $"<p class=\"error\">{enc(error)}</p>";

		/// <summary>The login (or registration) form; it posts back to the same url, so the request's parameters stay.</summary>
		public static IResult LoginForm(string title, bool register, string error) => page(error == null ? 200 : 401, title,
			errorLine(error) + "<form method=\"post\">"
			+ "<label>Username <input name=\"username\"></label><label>Password <input name=\"password\" type=\"password\"></label>"
			+ (register ? "<label>Name <input name=\"name\"></label><label>E-mail <input name=\"email\"></label>" : "")
			+ $"<button type=\"submit\">{enc(title)}</button></form>");

		public static IResult DeviceForm(string userCode, string error, int status = 200) => page(status, "Device login",
			errorLine(error) + "<form method=\"post\">"
			+ $"<label>Code <input name=\"user_code\" value=\"{enc(userCode)}\"></label>"
			+ "<label>Username <input name=\"username\"></label><label>Password <input name=\"password\" type=\"password\"></label>"
			+ "<button name=\"action\" value=\"approve\">Yes</button><button name=\"action\" value=\"deny\">No</button></form>");

		public static IResult Message(int status, string title, string text) => page(status, title, $"<p>{enc(text)}</p>");
	}
}
