/*
 * Pairs a backend type with a data client so BackendSelector can enable only the client for the
 * selected backend.
 */
using UnityEngine;
using Telrevia.DataCraft.Unity;

namespace SELTAVEL { 
    public class DataCraftClient: MonoBehaviour
    {
        [SerializeField] BackendManager.BackendType backendType = BackendManager.BackendType.Live;
        [SerializeField] MHDataCraftClient dataCraftClient = null;

        public BackendManager.BackendType Type => backendType;
        public MHDataCraftClient Client => dataCraftClient;
    }
}
