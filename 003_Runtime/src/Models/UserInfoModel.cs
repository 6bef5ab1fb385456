/*
 * Describes a user profile read from JSON with System.Text.Json: UserInfoModel holds identity
 * claims, organisation and group memberships and in-app licenses, with a nested type for each.
 * Groups carry slash-separated paths, and GetUnitsByParent compares those paths to pick out a
 * parent's direct children from UserGroups.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace Telrevia.Unity.Auth.Models
{
    public class InAppLicenseModel
    {
        [System.Text.Json.Serialization.JsonPropertyName("ProductId")]
        public string ProductId { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("LicensedFrom")]
        public DateTime LicensedFrom { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("LicensedUntil")]
        public DateTime LicensedUntil { get; set; }
    }

    public class RealmAccess
    {
        /// <summary>
        /// No default value, so Roles is null when the JSON has no roles field.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("roles")]
        public string[] Roles { get; set; }
    }

    public class UserInfoModel
    {
        [System.Text.Json.Serialization.JsonPropertyName("sub")]
        public string Sub { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("email")]
        public string Email { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("preferred_username")]
        public string Username { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("GlobalAdmin")]
        public bool GlobalAdmin { get; set; }

        /// <summary>
        /// The three arrays start empty, so an absent field reads as an empty array rather than
        /// null.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("Organisations")]
        public UserGroup[] Organisations { get; set; } = [];

        [System.Text.Json.Serialization.JsonPropertyName("Groups")]
        public UserGroupWithAdmin[] UserGroups { get; set; } = [];

        [System.Text.Json.Serialization.JsonPropertyName("Licenses")]
        public InAppLicenseModel[] Licenses { get; set; } = [];

        /// <summary>
        /// Kept as raw text, unlike the DateTime fields of each InAppLicenseModel.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("licensedUntil")]
        public string LicensedUntil { get; set; }

        /// <summary>
        /// A group matches when its path is the parent's path plus "/" plus its own name, so only
        /// direct children pass: for parent "/Org", group "Team" at "/Org/Team" matches but "Sub"
        /// at "/Org/Team/Sub" does not. The query is lazy and runs each time it is enumerated.
        /// </summary>
        public System.Collections.Generic.IEnumerable<UserGroup> GetUnitsByParent(UserGroup parent) => UserGroups.Where(ug => ug.Path == parent.Path + "/" + ug.Name);
    }

    public class UserGroup
    {
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public string Id { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("path")]
        public string Path { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Redeclares Id, Path and Name with new, so code that holds the object as UserGroupWithAdmin
    /// reads these properties and code that holds it as UserGroup reads the base ones.
    /// </summary>
    public class UserGroupWithAdmin : UserGroup
    {
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public new string Id { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("path")]
        public new string Path { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public new string Name { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("admin")]
        public bool IsAdmin { get; set; }
    }
}
