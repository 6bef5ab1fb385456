using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telrevia.DataCraft.Api.Models;
using Telrevia.DataCraft.Lib.Attributes;
using Telrevia.DataCraft.Lib.Models;

namespace Telrevia.DataCraft.Lib.Builders
{
    /// <summary>
    /// Builds the options of a node query step by step; every condition must hold (AND).
    /// </summary>
    public class DataCraftQueryBuilder
    {
        /// <summary>
        /// Build returns this same instance, so builder calls made after Build still change options
        /// already handed out.
        /// </summary>
        private readonly DataCraftQueryOptions options = new DataCraftQueryOptions();

        public DataCraftQueryBuilder SetLimit(int limit)
        {
            options.Limit = limit;
            return this;
        }

        public DataCraftQueryBuilder SetPage(int page)
        {
            options.Page = page;
            return this;
        }

        public DataCraftQueryBuilder SortDescending()
        {
            options.SortDescending = true;
            return this;
        }

        /// <summary>Only these fields come back; with none, only the nodes' identity comes back.</summary>
        public DataCraftQueryBuilder SetFieldsToReturn(params string[] fields)
        {
            // Replaces fields set earlier, including those from UseDefaults. A later UseDefaults
            // replaces these in turn.
            options.Fields = fields.ToList();
            return this;
        }

        /// <summary>Only nodes whose relation field points at the node with this app identifier.</summary>
        public DataCraftQueryBuilder RequireRelation(string relationProperty, string appIdentifier)
        {
            options.RequiredRelations ??= new Dictionary<string, string>();
            // A second call with the same relation key overwrites the first app identifier.
            options.RequiredRelations[relationProperty] = appIdentifier;
            return this;
        }

        public DataCraftQueryBuilder AddFilter(string key, string value)
        {
            return AddFilter(key, new[] { value });
        }

        /// <summary>Only nodes whose field holds one of the values.</summary>
        public DataCraftQueryBuilder AddFilter(string key, IEnumerable<string> values)
        {
            options.Filters ??= new Dictionary<string, IEnumerable<string>>();
            // Values for a repeated key accumulate: AddFilter("a", "x") then AddFilter("a", "y")
            // gives [x, y]. ToList takes a copy, so later changes to the caller's sequence do not
            // reach the options.
            options.Filters[key] = options.Filters.TryGetValue(key, out var known) ? known.Concat(values).ToList() : values.ToList();
            return this;
        }

        /// <summary>The scopes of T's scope attributes, the default scope ids and T's fields.</summary>
        public DataCraftQueryBuilder UseDefaults<T>()
        {
            var scopes = typeof(T).GetCustomAttributes<DataCraftScopeAttribute>().ToList();
            // Without scope attributes, the four include flags keep their defaults of true. An
            // audience scope such as Teacher carries User's bit, so it turns on IncludeUserNodes.
            if (scopes.Count > 0)
            {
                options.IncludeGlobalNodes = scopes.Any(a => a.Scope.HasFlag(DataCraftScopes.Global));
                options.IncludeLeafNodes = scopes.Any(a => a.Scope.HasFlag(DataCraftScopes.Leaf));
                options.IncludeUserNodes = scopes.Any(a => a.Scope.HasFlag(DataCraftScopes.User));
                options.IncludeUnitNodes = scopes.Any(a => a.Scope.HasFlag(DataCraftScopes.Unit));
            }

            // A null or empty default leaves any scope id already required in place.
            if (!string.IsNullOrEmpty(DCLib.Instance.DefaultLeafScopeId)) options.RequiredLeafScopeId = DCLib.Instance.DefaultLeafScopeId;
            if (!string.IsNullOrEmpty(DCLib.Instance.DefaultUserScopeId)) options.RequiredUserScopeId = DCLib.Instance.DefaultUserScopeId;
            // Lazy-loaded properties are left out, so the query does not return them.
            options.Fields = DCLib.Instance.GetNodeProperties(typeof(T), false).ToList();
            return this;
        }

        /// <summary>Every node of the type in every scope; the server allows this to global administrators only.</summary>
        public DataCraftQueryBuilder BrowseAllAsGlobalAdmin()
        {
            options.BrowseAllAsGlobalAdmin = true;
            return this;
        }

        public DataCraftQueryOptions Build()
        {
            return options;
        }
    }
}
