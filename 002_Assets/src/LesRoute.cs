/*
 * Node model built on NodeModel that adds a single Name field.
 */
using Telrevia.DataCraft.Lib.Attributes;
using Telrevia.DataCraft.Lib.Interfaces;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.NodeModels;
using Newtonsoft.Json;

namespace SELTAVEL {
    public class LesRoute : NodeModel
    {
        public string Name { get; set; }
    }
}
