using System;
using UnityEngine;

namespace SELTAVEL.PortfolioApp
{
    /// <summary>Background and text colour of a status pill or line.</summary>
    [Serializable]
    public class StatusViewColorPair
    {
        /// <summary>
        /// Defaults give black text on white when left unset in the Inspector.
        /// </summary>
        public Color BackgroundColor = Color.white;
        public Color TextColor = Color.black;
    }
}
