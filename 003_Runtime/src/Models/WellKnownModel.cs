/*
 * Holds an OpenID Connect discovery document, the JSON in which an authorization server lists its
 * endpoints and supported grant types. Every property is nullable, so a field the server omits
 * stays null. Endpoints map snake_case names through attributes; Issuer has none and is matched by
 * its property name.
 */
using System.Text.Json.Serialization;

namespace Telrevia.Unity.Auth.Models
{
    public class WellKnownModel
    {
        public string? Issuer { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("authorization_endpoint")]
        public string? AuthorizationEndpoint { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("token_endpoint")]
        public string? TokenEndpoint { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("introspection_endpoint")]
        public string? IntroSpectionEndpoint { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("userinfo_endpoint")]
        public string? UserInfoEndpoint { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("end_session_endpoint")]
        public string? EndSessionEndpoint { get; set; }

        /// <summary>
        /// Null, not empty, when the document lists no grant types.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("grant_types_supported")]
        public string[]? GrantTypesSupported { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("device_authorization_endpoint")]
        public string? DeviceAuthorizationEndpoint { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("revocation_endpoint")]
        public string? RevokactionEndpoint { get; set; }
    }
}
