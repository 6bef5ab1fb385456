/*
 * Holds the JSON reply of an OAuth token endpoint, mapping each snake_case field to a property
 * through System.Text.Json attributes; a successful reply fills the token fields, while a failed
 * one fills Error and ErrorDescription.
 */
using System.Text.Json.Serialization;

namespace Telrevia.Unity.Auth.Models
{
    /// <summary>
    /// Content returned by the Authorization Server TokenEndpoint
    /// </summary>
    public class AccessTokenResponseModel
    {
        [JsonPropertyName("access_token")]
        public string? AccessToken { get; set; }

        [JsonPropertyName("token_type")]
        public string? TokenType { get; set; }

        /// <summary>
        /// Lifetime of the access token in seconds; stays 0 when the reply has no expires_in field.
        /// </summary>
        [JsonPropertyName("expires_in")]
        public long ExpiresIn { get; set; }


        [JsonPropertyName("refresh_token")]
        public string? RefreshToken { get; set; }

        [JsonPropertyName("scope")]
        public string? Scope { get; set; }

        [JsonPropertyName("error")]
        public string? Error { get; set; }


        [JsonPropertyName("error_description")]
        public string? ErrorDescription { get; set; }
    }
}
