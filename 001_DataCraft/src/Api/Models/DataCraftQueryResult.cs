using System.Collections.Generic;

namespace Telrevia.DataCraft.Api.Models
{
    /// <summary>
    /// One page of query results with the page counts.
    /// </summary>
    public class DataCraftQueryResult
    {
        /// <summary>
        /// The nodes of this page, each turned into a model by DCLib.ToNode.
        /// </summary>
        public IEnumerable<Node> Result { get; set; }
        public int Page { get; set; }
        public int TotalPages { get; set; }
        public int TotalResults { get; set; }
    }
}
