/*
 * Conversion helpers that MHDataCraftClient registers as DCLib's AdditionalParseClass: one turns
 * an untyped node reference into a typed one, the other parses enum text.
 */
using System;
using Telrevia.DataCraft.Lib.Interfaces;
using Telrevia.DataCraft.Lib.Models;

namespace Telrevia.DataCraft.Unity
{
    public static partial class DataCraftUnityTypesParseMethods
    {
        public static NodeReference<T> ParseNode<T>(NodeReference dynModel) where T : INode, new()
        {
            if (dynModel == null) return null;
            return new NodeReference<T>()
            {
                AppIdentifier = dynModel.AppIdentifier,
                NodeDefinitionName = dynModel.NodeDefinitionName,
                Scope = dynModel.Scope
            };
        }

        public static T ParseGenericEnum<T>(string value) where T : Enum
        {
            // Case-sensitive; throws on null or an unknown name.
            return (T)Enum.Parse(typeof(T), value);
        }
    }
}
