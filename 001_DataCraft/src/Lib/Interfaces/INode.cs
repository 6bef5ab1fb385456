namespace Telrevia.DataCraft.Lib.Interfaces
{
    /// <summary>
    /// A node stored in DataCraft: the server's numeric id and the identifier the app gives it.
    /// </summary>
    public interface INode
    {
        int Id { get; set; }
        /// <summary>
        /// Relations and relation filters refer to nodes by AppIdentifier, not by Id.
        /// </summary>
        string AppIdentifier { get; set; }
    }
}
