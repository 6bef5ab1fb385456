/*
 * Data model for a bug report holding a user reference, report text, app version, platform, date
 * and an attached save file, with restricted, group-level DataCraft scope.
 */
using System;
using Telrevia.DataCraft.Lib.Attributes;
using Telrevia.DataCraft.Lib.Interfaces;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.NodeModels;
using Newtonsoft.Json;

namespace SELTAVEL {
    [DataCraftScope(DataCraftScopes.Restricted | DataCraftScopes.Group)]
    public class BugReportNode : NodeModel
    {
        public NodeReference<UserNode> User { get; set; }
        public string Report { get; set; }
        public string AppVersion { get; set; }
        public string Platform { get; set; }
        public DateTime Date { get; set; }
        public DataCraftFile Save { get; set; }
    }
}
