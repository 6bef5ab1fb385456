using System;
using Telrevia.DataCraft.Lib.Models;

namespace Telrevia.DataCraft.Lib.Attributes
{
    /// <summary>
    /// Names the scopes in which nodes of the marked model are looked for when they are queried.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class DataCraftScopeAttribute : Attribute
    {
        /// <summary>
        /// This may be a flag combination. UseDefaults includes every storage scope whose flag any
        /// of the attributes carries.
        /// </summary>
        public DataCraftScopes Scope { get; }

        public DataCraftScopeAttribute(DataCraftScopes scope)
        {
            Scope = scope;
        }
    }
}
