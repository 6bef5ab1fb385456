using UnityEngine;

namespace SELTAVEL.PortfolioApp {
    /// <summary>
    /// Base class for UI View Controllers
    /// </summary>
    [System.Serializable]
    public abstract class ViewController : MonoBehaviour, IViewController { }
}
