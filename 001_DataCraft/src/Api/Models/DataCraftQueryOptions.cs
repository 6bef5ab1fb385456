using System.Collections.Generic;

namespace Telrevia.DataCraft.Api.Models
{
    /// <summary>
    /// The body of a node query: which scopes to look in, which nodes match, which fields come back and which page.
    /// </summary>
    public class DataCraftQueryOptions
    {
        /// <summary>
        /// HitsPerPage and Page default to 30 and 1; Limit is separate from them.
        /// </summary>
        public bool Paginated { get; set; }
        public int HitsPerPage { get; set; } = 30;
        public int Page { get; set; } = 1;
        /// <summary>Maximum number of nodes (the page size when set); 0 means no limit.</summary>
        public int Limit { get; set; }
        public bool SortDescending { get; set; }
        public bool RetrievePageCountInfo { get; set; } = true;

        /// <summary>
        /// All four storage scopes are included by default. UseDefaults narrows them only when the
        /// model has scope attributes.
        /// </summary>
        public bool IncludeGlobalNodes { get; set; } = true;
        public bool IncludeLeafNodes { get; set; } = true;
        public bool IncludeUserNodes { get; set; } = true;
        public bool IncludeUnitNodes { get; set; } = true;
        /// <summary>
        /// Off by default, unlike the storage scopes above.
        /// </summary>
        public bool IncludeExtraPermissionNodes { get; set; }
        public bool BrowseAllAsGlobalAdmin { get; set; }

        /// <summary>
        /// UseDefaults fills these from DCLib's default scope ids when those are not null or empty.
        /// </summary>
        public string RequiredLeafScopeId { get; set; }
        public string RequiredUserScopeId { get; set; }

        /// <summary>The fields to return; null returns all, empty returns identity only.</summary>
        public IEnumerable<string> Fields { get; set; }
        /// <summary>Field key to accepted values: a node matches when the field holds one of them.</summary>
        public Dictionary<string, IEnumerable<string>> Filters { get; set; }
        /// <summary>Relation field key to the app identifier the relation must point at.</summary>
        public Dictionary<string, string> RequiredRelations { get; set; }
    }
}
