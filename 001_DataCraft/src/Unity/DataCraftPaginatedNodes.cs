/*
 * Holds one page of nodes of one node type, together with the page number and the totals of pages
 * and nodes.
 */
using System.Collections.Generic;
using Telrevia.DataCraft.Lib.Interfaces;

namespace Telrevia.DataCraft.Unity {
    public class DataCraftPaginatedNodes<T> where T : INode {
        public IEnumerable<T> Nodes { get; set; }
        public int Page { get; set; }
        public int TotalPages { get; set; }
        public int TotalNodes { get; set; }
    }
} 
