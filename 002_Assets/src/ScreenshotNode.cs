/*
 * Serializable data node in the DataCraft user scope that records one screenshot: its file,
 * creation time as a string, name, description and two integer counters.
 */
using System;
using Telrevia.DataCraft.Api.Models;
using Telrevia.DataCraft.Lib;
using Telrevia.DataCraft.Lib.Attributes;
using Telrevia.DataCraft.Lib.Models;
using Newtonsoft.Json;
using UnityEngine;

namespace SELTAVEL
{
    [Serializable]
    [DataCraftScope(DataCraftScopes.User)]
    public class ScreenshotNode : NodeModel
    {
        /// <summary>
        /// field: SerializeField marks each property's backing field, so Unity serializes these
        /// auto-properties.
        /// </summary>
        [field: SerializeField] public DataCraftFile File { get; set; } = null;
        [field: SerializeField] public string CreatedAt { get; set; }
        [field: SerializeField] public string Name { get; set; }
        [field: SerializeField] public string Description { get; set; }
        [field: SerializeField] public int RefCount { get; set; }
        [field: SerializeField] public int MarkedForDeletion { get; set; }
    }
}
