/*
 * Exception whose message is either given text or the name of the client's error reason.
 */
using System;

namespace Telrevia.DataCraft.Unity
{
    public class DataCraftException : Exception
    {
        public DataCraftException(string message) : base(message) { }
        public DataCraftException(MHDataCraftClient.ErrorReason reason) : base(reason.ToString()) { }
    }
}
