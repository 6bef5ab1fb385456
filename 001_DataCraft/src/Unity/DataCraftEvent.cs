/*
 * Builds an event record holding a type name, a description, a UTC timestamp and an ordered list
 * of value operations. Every public Set, Append and Delete method delegates to a protected
 * HandleSetValue or HandleSetRelation. Each of those adds one DataCraftEventValue carrying the
 * key, a type tag, a string form of the value and a ValueMode. The class only ever adds to Values,
 * so repeated calls on one key leave several entries in call order. Node relations can also carry
 * a filtered copy of the node's own values, chosen by dotted key paths in
 * GetRelationValuesWithKeys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrevia.DataCraft.Events.Shared.Models;
using Telrevia.DataCraft.Lib;
using Telrevia.DataCraft.Lib.Interfaces;

namespace Telrevia.DataCraft.Unity
{
    public class DataCraftEvent
    {
        /// <summary>
        /// Separates the segments of a keysToUpdate path, so "stats.hp" names key "hp" nested under
        /// key "stats".
        /// </summary>
        protected const string KeySeperator = ".";

        public string Type { get; set; }
        public string Description { get; set; } = string.Empty;
        public List<DataCraftEventValue> Values { get; set; } = new List<DataCraftEventValue>();
        /// <summary>
        /// Set once, when the event object is created, not when it is sent.
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;

        public DataCraftEvent(string eventName, string description)
        {
            Type = eventName;
            Description = description;
        }

        public void SetValue(string key, string value)
        {
            HandleSetValue(key, value, ValueMode.Set);
        }

        public void SetValue(string key, DateTime value)
        {
            HandleSetValue(key, value, ValueMode.Set);
        }

        public void SetValue(string key, float value)
        {
            HandleSetValue(key, value, ValueMode.Set);
        }

        public void SetValue(string key, double value)
        {
            HandleSetValue(key, value, ValueMode.Set);
        }
        
        public void SetValue(string key, int value)
        {
            HandleSetValue(key, value, ValueMode.Set);
        }

        /// <summary>
        /// With keysToUpdate null the relation carries only the node's type and identifier;
        /// otherwise it also carries the selected node values.
        /// </summary>
        public void SetRelation(string key, INode value, IEnumerable<string> keysToUpdate = null)
        {
            HandleSetRelation(key, value, ValueMode.Set, keysToUpdate);
        }

        public void SetRelation(string key, string relationType, string relationIdentifier)
        {
            HandleSetRelation(key, relationType, relationIdentifier, ValueMode.Set);
        }

        public void AppendValue(string key, string value)
        {
            HandleSetValue(key, value, ValueMode.Append);
        }

        public void AppendValue(string key, DateTime value)
        {
            HandleSetValue(key, value, ValueMode.Append);
        }

        public void AppendValue(string key, float value)
        {
            HandleSetValue(key, value, ValueMode.Append);
        }

        public void AppendValue(string key, double value)
        {
            HandleSetValue(key, value, ValueMode.Append);
        }
        
        public void AppendValue(string key, int value)
        {
            HandleSetValue(key, value, ValueMode.Append);
        }

        public void AppendRelation(string key, INode value)
        {
            HandleSetRelation(key, value, ValueMode.Append);
        }

        public void AppendRelation(string key, string relationType, string relationIdentifier)
        {
            HandleSetRelation(key, relationType, relationIdentifier, ValueMode.Append);
        }

        /// <summary>
        /// The empty value is a placeholder; the Remove mode carries the meaning.
        /// </summary>
        public void DeleteValue(string key)
        {
            HandleSetValue(key, "", ValueMode.Remove);
        }

        public void DeleteAllValues(string key)
        {
            HandleSetValue(key, "", ValueMode.DeleteAll);
        }

        /// <summary>
        /// The string overload leaves Type unset, unlike the typed overloads below.
        /// </summary>
        protected void HandleSetValue(string key, string value, ValueMode mode = ValueMode.Set)
        {
            Values.Add(new DataCraftEventValue() { Key = key, Value = value, Mode = mode });
        }

        protected void HandleSetValue(string key, DateTime value, ValueMode mode = ValueMode.Set)
        {
            // The "o" round-trip format writes an ISO 8601 string that keeps fractional seconds
            // and the DateTimeKind offset.
            Values.Add(new DataCraftEventValue()
            {
                Key = key,
                Type = "DateTime",
                Value = value.ToString("o"),
                Mode = mode
            });
        }

        protected void HandleSetValue(string key, float value, ValueMode mode = ValueMode.Set)
        {
            // The invariant culture keeps "." as the decimal separator, so 1.5f becomes "1.5"
            // under any locale.
            Values.Add(new DataCraftEventValue()
            {
                Key = key,
                Type = "Number",
                Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Mode = mode
            });
        }

        protected void HandleSetValue(string key, int value, ValueMode mode = ValueMode.Set)
        {
            Values.Add(new DataCraftEventValue()
            {
                Key = key,
                Type = "Number",
                Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Mode = mode
            });
        }

        protected void HandleSetValue(string key, double value, ValueMode mode = ValueMode.Set)
        {
            Values.Add(new DataCraftEventValue()
            {
                Key = key,
                Type = "Number",
                Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Mode = mode
            });
        }

        protected void HandleSetRelation(string key, string relationType, string relationIdentifier, ValueMode mode = ValueMode.Set)
        {
            // Only the identifier is checked; relationType may be null or empty.
            if (string.IsNullOrEmpty(relationIdentifier))
            {
                throw new ArgumentException($"{nameof(relationIdentifier)} can't be null or empty.");
            }
            Values.Add(new DataCraftEventValue() { Key = key, Type = "NodeRelation", Relation = relationType, Value = relationIdentifier, Mode = mode });
        }
        
        protected void HandleSetRelation(string key, INode value, ValueMode mode = ValueMode.Set, IEnumerable<string> keysToUpdate = null)
        {
            // A null node fails here with a NullReferenceException before any entry is added.
            if (string.IsNullOrEmpty(value.AppIdentifier))
            {
                throw new ArgumentException("Node has no app identifier, can't set this as relation.");
            }

            DataCraftEventValue v = new DataCraftEventValue()
            {
                Key = key,
                Type = "NodeRelation",
                Relation = DCLib.Instance.GetNameFromNodeType(value.GetType()),
                Value = value.AppIdentifier,
                Mode = mode,
            };

            if (keysToUpdate != null)
            {
                // Only the node's values whose keys match keysToUpdate are kept, in the form
                // produced by the nested filter below.
                IEnumerable<DataCraftEventValue> nodeValues = DCLib.Instance.ExtractNodeValues(value, 0, 0);
                v.RelationValues = GetRelationValuesWithKeys(nodeValues,keysToUpdate);
            }
         
            Values.Add(v);
        }

        protected IEnumerable<DataCraftEventValue> GetRelationValuesWithKeys(IEnumerable<DataCraftEventValue> values, IEnumerable<string> keys, string currentPath = "")
        {
            // At the root currentPath is "", so every key passes the StartsWith test and is split
            // into its segments.
            IEnumerable<string[]> keyPath = keys.Where(k => k.StartsWith(currentPath)).Select(k => k.Split(KeySeperator));
            return GetRelationValuesWithKeys(values, keyPath, currentPath);
        }
        
        protected IEnumerable<DataCraftEventValue> GetRelationValuesWithKeys(IEnumerable<DataCraftEventValue> values, IEnumerable<string[]> keys, string currentPath = "")
        {
            // The depth equals the number of segments in currentPath: "" gives 0, "stats" gives 1,
            // "stats.hp" gives 2.
            int loopIndex = currentPath == string.Empty ? 0 : currentPath.Split(KeySeperator).Length;
            // Paths too short to reach this depth drop out, so "name" gives no segment at depth 1.
            IEnumerable<string> currentKeys = keys.Where(kp => loopIndex < kp.Length).Select(kp => kp[loopIndex]);
            // With keys "stats.hp" and "name", the root keeps values "stats" and "name". The
            // nested values of "stats" are filtered again at depth 1 and keep only "hp". Segments
            // match by position alone, so the depth-1 segment of every path counts whatever its
            // first segment is. Each match is copied, and the copies are built lazily when the
            // result is enumerated.
            return values.Where(v => currentKeys.Contains(v.Key)).Select(v => new DataCraftEventValue(){ Key = v.Key, Type = v.Type, Value = v.Value, Mode = v.Mode, Relation = v.Relation, RelationValues = v.RelationValues != null ? GetRelationValuesWithKeys(v.RelationValues, keys, currentPath == string.Empty ? v.Key : currentPath + KeySeperator + v.Key) : null});
        }
    }
}
