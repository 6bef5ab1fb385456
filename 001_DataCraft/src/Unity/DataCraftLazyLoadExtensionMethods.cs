/*
 * Loads a lazy property on demand: LoadValue asks the client for one named field of the parent
 * node by its Id. On success the library converts the returned fields to the property's declared
 * type, stores the result in Value and passes it to onValueRetrieved. Failures go only to
 * onFailureCallback and leave Value as it was.
 */
using System;
using Telrevia.DataCraft.Api.Models;
using Telrevia.DataCraft.Lib;
using Telrevia.DataCraft.Lib.Models;

namespace Telrevia.DataCraft.Unity
{
    public static class DataCraftLazyLoadExtensionMethods
    {
        public static void LoadValue<T>(this DataCraftLazyLoad<T> lazyLoadProp, Action<T> onValueRetrieved,
            Action<MHDataCraftClient.ErrorReason> onFailureCallback)
        {
            var typeName = DCLib.Instance.GetNameFromNodeType(lazyLoadProp.parent.GetType());
            MHDataCraftClient.Instance.GetNodeField(lazyLoadProp.parent.Id, lazyLoadProp.propertyName,
                (fields) => OnGetNodeFieldRetrieved(lazyLoadProp, onValueRetrieved, fields), onFailureCallback);
        }

        private static void OnGetNodeFieldRetrieved<T>(DataCraftLazyLoad<T> lazyLoadProp, Action<T> onValueRetrieved,
            System.Collections.Generic.IEnumerable<NodeField> fields)
        {
            // The target type is found by reflection on the parent's runtime type, so propertyName
            // must match one of its public property names exactly.
            lazyLoadProp.Value = (T)DCLib.Instance.GetValue(lazyLoadProp.parent,
                lazyLoadProp.parent.GetType().GetProperty(lazyLoadProp.propertyName).PropertyType, fields,
                lazyLoadProp.propertyName);
            onValueRetrieved.Invoke(lazyLoadProp.Value);
        }
    }
}
