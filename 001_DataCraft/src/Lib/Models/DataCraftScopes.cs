using System;

namespace Telrevia.DataCraft.Lib.Models
{
    /// <summary>
    /// Where nodes live. Global, Leaf (= Workspace), User and Unit are the storage scopes a query can include;
    /// the audience scopes (Restricted, Group, Client, Teacher, Student, Private) carry the storage scope
    /// their nodes are kept in, so a combination like Teacher | Student still names the scopes to query.
    /// </summary>
    [Flags]
    public enum DataCraftScopes
    {
        Global = 1,
        Leaf = 2,
        Workspace = Leaf,
        User = 4,
        Unit = 8,
        All = Global | Leaf | User | Unit,
        /// <summary>
        /// Each audience scope adds one bit above 8 to its storage scope's bit. HasFlag(User)
        /// therefore holds for Teacher, while All carries none of the audience bits.
        /// </summary>
        Restricted = User | 16,
        Group = Unit | 32,
        Client = Unit | 64,
        Teacher = User | 128,
        Student = User | 256,
        Private = User | 512
    }
}
