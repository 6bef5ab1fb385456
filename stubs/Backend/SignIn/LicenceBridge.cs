// Backend stand-in, licence part: the "bridge" admin API that SubscriptionApi claims store licences from.
// No store purchase can be checked here, so every claim is refused.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
	internal static class LicenceBridge
	{
		public static void Map(WebApplication app)
		{
			app.MapPost("/ClaimLicense/{store}/{owner}", (string store, string owner) =>
			{
				bool known = (store == "apple" || store == "android" || store == "test") && (owner == "user" || owner == "group");
				return Results.Json(new JsonObject
				{
					["Success"] = false, ["LicenseId"] = "", ["ProductId"] = "", ["ExpirationDate"] = null, ["LicenseState"] = "Refused",
					["Message"] = known ? $"The {store} purchase could not be verified; no {owner} licence was claimed." : "Unknown licence store.",
				}, statusCode: known ? StatusCodes.Status403Forbidden : StatusCodes.Status404NotFound);
			});
		}
	}
}
