/*
 * Plain node model that implements INode directly instead of deriving from NodeModel, so it
 * declares its own integer Id. Its implicit parameterless constructor lets it serve as T in
 * DataCraftFetcherT.
 */
using System;
using Telrevia.DataCraft.Lib.Attributes;
using Telrevia.DataCraft.Lib.Interfaces;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.NodeModels;
using Newtonsoft.Json;

namespace SELTAVEL {
    public class EventNode : INode
    {
        public int Id { get; set; }
        public string AppIdentifier { get; set; }
        public int Type { get; set; }
        public int RequiredExperience { get; set; }
        public int Weight { get; set; }
        public int Duration { get; set; }
        public int Cost { get; set; }
        public int Percentage { get; set; }
        public string Title{ get; set; }
        public string Description { get; set; }
    }
}
