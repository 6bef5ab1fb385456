/*
 * Lowercases only the first character of each JSON property name, so "UserName" becomes
 * "userName"; an empty name throws.
 */
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Telrevia.DataCraft.Unity
{
    public class JsonContractResolver : DefaultContractResolver
    {
        protected override string ResolvePropertyName(string propertyName)
        {
            var updatedField = propertyName[0].ToString().ToLower() + propertyName.Substring(1);
            return base.ResolvePropertyName(updatedField);
        }
    }
}
