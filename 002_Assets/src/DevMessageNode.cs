/*
 * Data model for a message with an integer reward, with restricted, group-level DataCraft scope.
 */
using Telrevia.DataCraft.Lib.Attributes;
using Telrevia.DataCraft.Lib.Models;
using Newtonsoft.Json;

namespace SELTAVEL
{
    [DataCraftScope(DataCraftScopes.Restricted | DataCraftScopes.Group)]
    public class DevMessageNode : NodeModel
    {
        public string Message { get; set; }
        public int Reward { get; set; }
    }
}
