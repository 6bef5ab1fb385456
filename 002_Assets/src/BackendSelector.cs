/*
 * Chooses which backend the game uses and enables only the login and data client objects that
 * belong to it. BackendManager keeps the choice in PlayerPrefs and reads a missing key or NONE as
 * Live. BackendSelector reads that choice when its single surviving instance awakes and switches
 * the serialized LoginStarter and DataCraftClient objects on or off to match.
 */
using UnityEngine;

namespace SELTAVEL
{
    public static class BackendManager
    {
        public enum BackendType
        {
            NONE = 0,
            Live = 1, // Default 
            Test = 2,
            Acceptation = 3
        }
        static string backendKey = "backend_type";

        public static BackendType Get_BackendType()
        {
            if (!PlayerPrefs.HasKey(backendKey)) return BackendType.Live;

            BackendType type = (BackendType)PlayerPrefs.GetInt(backendKey);
            if (type == BackendType.NONE) return BackendType.Live;
            return type;
        }

        public static void Do_SetBackendType(BackendType backendType)
        {
            BackendType current = Get_BackendType();

            if (backendType == current) return;

            // Any real switch of backend deletes the saved logintype key, so a login type stored
            // under the old backend is not kept.
            PlayerPrefs.DeleteKey("logintype");

            // Live and NONE are stored by removing the key, which Get_BackendType reads back as
            // Live. Test is stored as 2 and Acceptation as 3.
            if (backendType == BackendType.NONE || backendType == BackendType.Live)
            {
                PlayerPrefs.DeleteKey(backendKey);
                return;
            }

            int num = System.Convert.ToInt32(backendType);
            PlayerPrefs.SetInt(backendKey, num);
        }
    }

    public class BackendSelector : MonoBehaviour
    {
        const string undoTag = "Selecting backend";
        static BackendSelector instance;

        [SerializeField] LoginStarter[] loginStarters = null;
        [SerializeField] DataCraftClient[] dataCraftClients = null;

        void Awake()
        {
            // A later selector, for example from loading the scene again, is disabled and
            // destroyed so the first instance stays in charge.
            if (instance != null && instance != this) // if an instance of this class already exists
            {
                gameObject.SetActive(false);
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);

            do_SelectBackend();
        }

        void do_SelectBackend()
        {
            BackendManager.BackendType type = BackendManager.Get_BackendType();

            foreach (LoginStarter loginStarter in loginStarters)
                loginStarter.gameObject.SetActive(loginStarter.BackendType == type);

            foreach (DataCraftClient client in dataCraftClients)
                client.Client.gameObject.SetActive(client.Type == type);
        }


    }
}
