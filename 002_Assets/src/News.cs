/*
 * Serializable data for one news entry: an identifier, a message, two button labels and a URL to
 * open.
 */
using System;

namespace SELTAVEL
{
    [Serializable]
    public class News
    {
        public string identifier;
        public string message;
        public string buttonText1;
        public string buttonText2;
        public string urlToOpen;
    }
}
