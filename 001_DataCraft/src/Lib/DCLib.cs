/*
 * Turns node model objects into the values sent to the server and turns server nodes back into
 * models, using reflection over each model's public properties. get_fieldProperties picks the
 * properties that count as fields, and get_elementType, get_typeName and get_lazyValueType sort
 * each one into plain, list or lazy-loaded. ExtractNodeValues and get_eventValue write values out
 * as DataCraftEventValues. ToNode, GetValue and get_parsedValue read NodeFields back. The static
 * Instance holds shared settings (default scope ids, JSON hooks, the extra parse class) that the
 * query builder and NodeReference also read, so set them before building queries or parsing nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Telrevia.DataCraft.Api.Models;
using Telrevia.DataCraft.Events.Shared.Models;
using Telrevia.DataCraft.Lib.Interfaces;
using Telrevia.DataCraft.Lib.Models;

namespace Telrevia.DataCraft.Lib
{
    /// <summary>
    /// The SDK's shared state and its node reflection: a node model's public read/write properties (other than its
    /// identity and scope) are its fields. Values go to the server as DataCraftEventValues and come back as NodeFields.
    /// </summary>
    public class DCLib
    {
        /// <summary>
        /// One shared instance; DataCraftQueryBuilder.UseDefaults and NodeReference read their
        /// settings and type names from it.
        /// </summary>
        public static DCLib Instance { get; } = new DCLib();

        /// <summary>
        /// Starts as a no-op so callers need not check for null before logging.
        /// </summary>
        public Action<string> LogHandler { get; set; } = _ => { };
        /// <summary>
        /// UseDefaults copies this into RequiredLeafScopeId only when it is non-empty, so the empty
        /// default leaves the query unrestricted.
        /// </summary>
        public string DefaultLeafScopeId { get; set; } = string.Empty;
        /// <summary>
        /// Like DefaultLeafScopeId, but it starts as null; UseDefaults skips both null and empty.
        /// </summary>
        public string DefaultUserScopeId { get; set; }
        /// <summary>Stores fields of a JSON object type as JSON text.</summary>
        public IJsonObjectHandler JsonObjectHandler { get; set; }
        /// <summary>A class with static parse methods: ParseNode&lt;T&gt;(NodeReference), ParseGenericEnum&lt;T&gt;(string), Parse{TypeName}(string).</summary>
        public Type AdditionalParseClass { get; set; }
        /// <summary>
        /// JSON hooks behind JsonObjectConverter and the "Json" fallback in get_eventValue and
        /// get_parsedValue; swapping them changes how every such field is written and read.
        /// </summary>
        public Func<object, string> DCJsonSerializer { get; set; } = o => JsonConvert.SerializeObject(o);
        public Func<Type, string, object> DCJsonDeserializer { get; set; } = (type, json) => JsonConvert.DeserializeObject(json, type);

        /// <summary>
        /// These names are excluded from the field properties because they travel as the node's own
        /// identity and scope, not as stored fields.
        /// </summary>
        private static readonly string[] identityProperties = { nameof(NodeModel.Id), nameof(NodeModel.AppIdentifier), nameof(NodeModel.Scope), nameof(NodeModel.ScopeId) };

        /// <summary>
        /// When set on JsonObjectHandler, a type it accepts is stored as one JSON text instead of
        /// being treated as a list or parsed another way.
        /// </summary>
        public interface IJsonObjectHandler
        {
            bool CanHandle(Type type);
            string ToJson(object value);
            object FromJson(Type type, string json);
        }

        /// <summary>Handles every field whose type is T or derives from it, through the SDK's JSON functions.</summary>
        public class JsonObjectConverter<T> : IJsonObjectHandler
        {
            /// <summary>
            /// Accepts T and any subtype, so JsonObjectConverter&lt;JsonObject&gt; also covers
            /// classes derived from JsonObject.
            /// </summary>
            public bool CanHandle(Type type) => typeof(T).IsAssignableFrom(type);
            public string ToJson(object value) => Instance.DCJsonSerializer(value);
            public object FromJson(Type type, string json) => Instance.DCJsonDeserializer(type, json);
        }

        /// <summary>The node definition name of a model type: its class name without a trailing "Node".</summary>
        public string GetNameFromNodeType(Type type)
        {
            var name = type.Name;
            // A generic type name carries a backtick and an arity, so "Wrapper`1" is cut to
            // "Wrapper" before the suffix check.
            var tick = name.IndexOf('`');
            if (tick >= 0) name = name.Substring(0, tick);
            // "LessonNode" becomes "Lesson". A class named just "Node" keeps its name, because the
            // length must be above 4.
            return name.Length > 4 && name.EndsWith("Node", StringComparison.Ordinal) ? name.Substring(0, name.Length - 4) : name;
        }

        public IEnumerable<string> GetNodeProperties<T>(bool includeLazyLoaded)
        {
            return GetNodeProperties(typeof(T), includeLazyLoaded);
        }

        public IEnumerable<string> GetNodeProperties(Type type, bool includeLazyLoaded)
        {
            // With includeLazyLoaded false, the DataCraftLazyLoad<T> properties are left out;
            // UseDefaults uses this so lazy fields are not fetched with the node.
            return get_fieldProperties(type).Where(p => includeLazyLoaded || get_lazyValueType(p.PropertyType) == null).Select(p => p.Name).ToList();
        }

        /// <summary>
        /// The node's fields as values to store. A list becomes a DeleteAll followed by one Append per item;
        /// a relation carries the related node's own values while depth is below updateReferenceDepth.
        /// </summary>
        public IEnumerable<DataCraftEventValue> ExtractNodeValues(INode node, int updateReferenceDepth = 0, int depth = 0)
        {
            var values = new List<DataCraftEventValue>();
            foreach (var property in get_fieldProperties(node.GetType()))
            {
                var type = property.PropertyType;
                // Lazy-loaded fields are never written back with the node.
                if (get_lazyValueType(type) != null) continue;
                var value = property.GetValue(node);
                var elementType = get_elementType(type);
                if (elementType == null)
                {
                    values.Add(get_eventValue(property.Name, type, value, ValueMode.Set, updateReferenceDepth, depth));
                    continue;
                }

                // The DeleteAll clears what is stored under the key before the appends, so the
                // list replaces the stored values instead of adding to them. A list ["a","b"]
                // gives three values: DeleteAll, Append "a", Append "b".
                values.Add(new DataCraftEventValue() { Key = property.Name, Type = get_typeName(elementType), Value = string.Empty, Mode = ValueMode.DeleteAll });
                // A null list still sends the DeleteAll, so it clears the stored values.
                foreach (var item in (IEnumerable)value ?? Array.Empty<object>())
                {
                    values.Add(get_eventValue(property.Name, elementType, item, ValueMode.Append, updateReferenceDepth, depth));
                }
            }

            return values;
        }

        /// <summary>Builds the model T from a node the server sent.</summary>
        public T ToNode<T>(Node n) where T : INode, new()
        {
            // Id and AppIdentifier are set on every model; Scope and ScopeId only exist on
            // NodeModel.
            var node = new T() { Id = n.Id, AppIdentifier = n.AppIdentifier };
            if (node is NodeModel model)
            {
                model.ScopeId = n.ScopeId;
                // Matching is case-insensitive, so "leaf" or "Leaf" both give
                // DataCraftScopes.Leaf; an unknown name leaves Scope at its default.
                if (Enum.TryParse(n.Scope, true, out DataCraftScopes scope)) model.Scope = scope;
            }

            var fields = n.Fields ?? new List<NodeField>();
            foreach (var property in get_fieldProperties(typeof(T)))
            {
                var type = property.PropertyType;
                // Key matching ignores case, here and in GetValue, so a field "title" fills
                // property Title.
                var present = fields.Any(f => string.Equals(f.Key, property.Name, StringComparison.OrdinalIgnoreCase));
                var lazyType = get_lazyValueType(type);
                if (lazyType != null)
                {
                    // The lazy wrapper is built even when the field is absent, with parent and
                    // propertyName set by reflection so it can be loaded later; these field names
                    // must match DataCraftLazyLoad.
                    var lazy = Activator.CreateInstance(type);
                    type.GetField("parent").SetValue(lazy, node);
                    type.GetField("propertyName").SetValue(lazy, property.Name);
                    if (present) type.GetProperty("Value").SetValue(lazy, GetValue(node, type, fields, property.Name));
                    property.SetValue(node, lazy);
                }
                else if (present || type == typeof(DataCraftFile) || get_elementType(type) != null)
                {
                    property.SetValue(node, GetValue(node, type, fields, property.Name));
                }
            }

            return node;
        }

        /// <summary>
        /// The value of the property propertyName (of type propertyType) read from the fields of its parent node.
        /// For a lazy-loaded property the loaded value itself is returned.
        /// </summary>
        public object GetValue(INode parent, Type propertyType, IEnumerable<NodeField> fields, string propertyName)
        {
            // A lazy property type is unwrapped, so the value returned is the inner T, not the
            // wrapper.
            propertyType = get_lazyValueType(propertyType) ?? propertyType;
            var own = (fields ?? Enumerable.Empty<NodeField>()).Where(f => string.Equals(f.Key, propertyName, StringComparison.OrdinalIgnoreCase)).ToList();
            var elementType = get_elementType(propertyType);
            if (elementType == null)
            {
                // When a single-valued key arrives more than once, the last field wins.
                var field = own.LastOrDefault();
                if (field == null)
                {
                    // A missing field gives an empty file, the default of a value type (0, false),
                    // or null for reference types.
                    return propertyType == typeof(DataCraftFile) ? DataCraftFile.CreateEmpty(parent, propertyName)
                        : propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null;
                }

                return get_parsedValue(parent, propertyType, field, propertyName);
            }

            // List items are first collected in a List<elementType> and then shaped to the
            // property's own collection type.
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (var field in own)
            {
                list.Add(get_parsedValue(parent, elementType, field, propertyName));
            }

            if (propertyType.IsArray)
            {
                var array = Array.CreateInstance(elementType, list.Count);
                list.CopyTo(array, 0);
                return array;
            }

            // IEnumerable<T>, IList<T> and List<T> take the list as it is. A DataCraftList<T> does
            // not, so it is created and filled through ICollection<T>.Add.
            if (propertyType.IsAssignableFrom(list.GetType())) return list;
            var collection = Activator.CreateInstance(propertyType);
            var add = typeof(ICollection<>).MakeGenericType(elementType).GetMethod("Add");
            foreach (var item in list) add.Invoke(collection, new[] { item });
            return collection;
        }

        #region Reflection helpers

        private IEnumerable<PropertyInfo> get_fieldProperties(Type type)
        {
            // Only public instance properties that can be read and written and are not indexers
            // count as fields; JsonIgnore also keeps a property out.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .Where(p => !identityProperties.Contains(p.Name))
                .Where(p => p.GetCustomAttribute<JsonIgnoreAttribute>() == null);
        }

        private static Type get_lazyValueType(Type type)
        {
            // Gives T for DataCraftLazyLoad<T> and null for any other type.
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(DataCraftLazyLoad<>) ? type.GetGenericArguments()[0] : null;
        }

        /// <summary>The item type when the type is a list field (an array or a generic collection), else null.</summary>
        private Type get_elementType(Type type)
        {
            // string is an IEnumerable<char> and must stay single-valued; types the JSON handler
            // accepts are stored whole, not per item.
            if (type == typeof(string) || (JsonObjectHandler?.CanHandle(type) ?? false)) return null;
            if (type.IsArray) return type.GetElementType();
            // Dictionaries are generic enumerables of pairs but are kept as one value; a
            // non-generic class such as JsonObject also returns null here.
            if (!type.IsGenericType || typeof(IDictionary).IsAssignableFrom(type)) return null;
            // The type itself is added because an interface type like IEnumerable<T> does not list
            // itself among its interfaces.
            var collection = type.GetInterfaces().Append(type)
                .FirstOrDefault(i => i.IsGenericType && (i.GetGenericTypeDefinition() == typeof(ICollection<>) || i.GetGenericTypeDefinition() == typeof(IEnumerable<>)));
            return collection?.GetGenericArguments()[0];
        }

        private static bool get_isNumber(Type type)
        {
            return type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte) || type == typeof(uint)
                || type == typeof(ulong) || type == typeof(float) || type == typeof(double) || type == typeof(decimal);
        }

        private string get_typeName(Type type)
        {
            // Nullable types get the name of their underlying type, so int? is "Number" like int.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(DataCraftFile)) return "File";
            if (typeof(NodeReference).IsAssignableFrom(type) || typeof(INode).IsAssignableFrom(type)) return "NodeRelation";
            if (type == typeof(bool)) return "Boolean";
            if (get_isNumber(type)) return "Number";
            if (type == typeof(DateTime) || type == typeof(DateTimeOffset)) return "DateTime";
            // Enums and types with a Parse{TypeName} method in AdditionalParseClass are sent as
            // strings; anything unmatched falls to "Json".
            if (type == typeof(string) || type.IsEnum || get_parseMethod(type) != null) return "String";
            return "Json";
        }

        private MethodInfo get_parseMethod(Type type)
        {
            // The method must be public, static and take exactly one string; with no
            // AdditionalParseClass set this returns null.
            return AdditionalParseClass?.GetMethod("Parse" + type.Name, BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
        }

        private DataCraftEventValue get_eventValue(string key, Type type, object value, ValueMode mode, int updateReferenceDepth, int depth)
        {
            var eventValue = new DataCraftEventValue() { Key = key, Type = get_typeName(type), Mode = mode };
            switch (value)
            {
                case null:
                    break;
                // NodeReference is tested before INode and the cases run in order, so each value
                // takes the first branch that fits.
                case NodeReference reference:
                    // For NodeReference<T> the Type property is used, which falls back to T's name
                    // when NodeDefinitionName is empty; a plain NodeReference uses
                    // NodeDefinitionName.
                    eventValue.Relation = reference.GetType().GetProperty("Type")?.GetValue(reference) as string ?? reference.NodeDefinitionName;
                    eventValue.Value = reference.AppIdentifier;
                    var referenced = reference.GetType().GetProperty("Node")?.GetValue(reference) as INode;
                    // Related node values nest only while depth is below updateReferenceDepth:
                    // with 0 none are sent, with 1 only the direct relations' own values.
                    if (referenced != null && depth < updateReferenceDepth)
                        eventValue.RelationValues = ExtractNodeValues(referenced, updateReferenceDepth, depth + 1).ToList();
                    break;
                case INode related:
                    eventValue.Relation = GetNameFromNodeType(related.GetType());
                    eventValue.Value = related.AppIdentifier;
                    break;
                case DataCraftFile file:
                    eventValue.Value = file.Value;
                    break;
                case string text:
                    eventValue.Value = text;
                    break;
                case bool flag:
                    eventValue.Value = flag ? "true" : "false";
                    break;
                case DateTime date:
                    // The round-trip "o" format keeps the time's kind or offset, which the
                    // DateTimeStyles.RoundtripKind parse in get_parsedValue reads back.
                    eventValue.Value = date.ToString("o", CultureInfo.InvariantCulture);
                    break;
                case DateTimeOffset date:
                    eventValue.Value = date.ToString("o", CultureInfo.InvariantCulture);
                    break;
                case Enum enumValue:
                    eventValue.Value = enumValue.ToString();
                    break;
                default:
                    // Numbers are formatted with the invariant culture, so 1.5 is sent as "1.5"
                    // whatever the machine's locale.
                    eventValue.Value = eventValue.Type == "Json"
                        ? (JsonObjectHandler?.CanHandle(value.GetType()) ?? false ? JsonObjectHandler.ToJson(value) : DCJsonSerializer(value))
                        : Convert.ToString(value, CultureInfo.InvariantCulture);
                    break;
            }

            return eventValue;
        }

        private object get_parsedValue(INode parent, Type type, NodeField field, string propertyName)
        {
            var value = field.Value;
            if (type == typeof(DataCraftFile))
            {
                return new DataCraftFile()
                {
                    Node = parent,
                    Key = propertyName,
                    Value = value ?? string.Empty,
                    ValueType = field.ValueType,
                    Relation = field.Relation,
                    HasFile = !string.IsNullOrEmpty(value),
                    ExtraProperties = get_fileProperties(field.ExtraProperties)
                };
            }

            if (typeof(NodeReference).IsAssignableFrom(type))
            {
                // An empty relation value gives no reference at all rather than an empty one.
                if (string.IsNullOrEmpty(value)) return null;
                var dynModel = new NodeReference() { AppIdentifier = value, NodeDefinitionName = field.Relation };
                var parseNode = AdditionalParseClass?.GetMethod("ParseNode", BindingFlags.Public | BindingFlags.Static);
                // With a ParseNode method available, a generic NodeReference<T> is built by that
                // method for T; otherwise a plain instance gets the identifier and relation copied
                // in.
                if (parseNode != null && type.IsGenericType)
                    return parseNode.MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, new object[] { dynModel });
                var reference = (NodeReference)Activator.CreateInstance(type);
                reference.AppIdentifier = dynModel.AppIdentifier;
                reference.NodeDefinitionName = dynModel.NodeDefinitionName;
                return reference;
            }

            if (type == typeof(string)) return value;
            var underlying = Nullable.GetUnderlyingType(type);
            // An empty value gives null for reference and nullable types and the default for other
            // value types, so an empty number field reads as 0.
            if (string.IsNullOrEmpty(value)) return underlying != null || !type.IsValueType ? null : Activator.CreateInstance(type);
            type = underlying ?? type;

            if (typeof(INode).IsAssignableFrom(type))
            {
                var related = (INode)Activator.CreateInstance(type);
                related.AppIdentifier = value;
                return related;
            }

            if (type.IsEnum)
            {
                var parseEnum = AdditionalParseClass?.GetMethod("ParseGenericEnum", BindingFlags.Public | BindingFlags.Static);
                return parseEnum != null ? parseEnum.MakeGenericMethod(type).Invoke(null, new object[] { value }) : Enum.Parse(type, value, true);
            }

            // "1" and "0" are accepted alongside bool.Parse's "true" and "false" in any case;
            // other text makes bool.Parse throw.
            if (type == typeof(bool)) return value == "1" || (value != "0" && bool.Parse(value));
            if (type == typeof(float) || type == typeof(double))
                return Convert.ChangeType(double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
            if (get_isNumber(type))
                return Convert.ChangeType(decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
            if (type == typeof(DateTime)) return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type == typeof(DateTimeOffset)) return DateTimeOffset.Parse(value, CultureInfo.InvariantCulture);
            if (JsonObjectHandler?.CanHandle(type) ?? false) return JsonObjectHandler.FromJson(type, value);

            var parseMethod = get_parseMethod(type);
            if (parseMethod != null) return parseMethod.Invoke(null, new object[] { value });
            // Every type not matched above is read as JSON with the configurable deserializer.
            return DCJsonDeserializer(type, value);
        }

        private static DataCraftFileProperties get_fileProperties(object extraProperties)
        {
            switch (extraProperties)
            {
                case null:
                    return new DataCraftFileProperties();
                case DataCraftFileProperties properties:
                    return properties;
                case string json:
                    // A JSON string such as the server's file text is deserialized; an empty one
                    // gives empty properties.
                    return string.IsNullOrEmpty(json) ? new DataCraftFileProperties() : JsonConvert.DeserializeObject<DataCraftFileProperties>(json);
                default:
                    // Any other object, such as an already-parsed JSON object, is serialized and
                    // read back to convert it.
                    return JsonConvert.DeserializeObject<DataCraftFileProperties>(JsonConvert.SerializeObject(extraProperties));
            }
        }

        #endregion
    }
}
