/*
 * A storage building holding one resource type at a time, up to a capacity raised by unlock buffs.
 * Stored type and amount are savable. After data is read, and whenever the type or amount changes,
 * bale objects are rebuilt or shown from the layered anchors, and the fill image and count text
 * are refreshed. Adding and subtracting resources notify the resource UI for the stored type.
 * While the building interior is shown it holds hay and straw display tokens, which it returns
 * when the interior hides or the building is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using MiriNor;
using NaughtyAttributes;
using TMPro;

namespace SELTAVEL
{
    /// <summary>
    /// Building for storing a resource. At first just used for Feed (Straw or Hay)
    /// </summary>
    public class Instance_Storage : Instance_Building
    {
        /// <summary>
        /// A group of bale anchors; a bale is created at each anchor, and bales are shown layer by
        /// layer in array order.
        /// </summary>
        [System.Serializable]
        class StorageLayer
        {
            public Transform[] anchors;

            public void Do_ShuffleOrder()
            {
            }

            public void Do_OffsetAnchors()
            {
                // Jitters each anchor: up to 0.01 units in x and z, up to 5 degrees about y, and a
                // random mirror in x, so bales do not line up exactly.
                for (int i = 0; i < anchors.Length; i++)
                {
                    anchors[i].localPosition = new Vector3(
                        anchors[i].localPosition.x + Random.Range(-0.01f, 0.01f),
                        anchors[i].localPosition.y,
                        anchors[i].localPosition.z + Random.Range(-0.01f, 0.01f));

                    anchors[i].localEulerAngles = new Vector3(
                        anchors[i].localEulerAngles.x,
                        anchors[i].localEulerAngles.y + Random.Range(-5f, 5f),
                        anchors[i].localEulerAngles.z);

                    anchors[i].localScale = new Vector3(
                        anchors[i].localScale.x * (Random.Range(0, 2) == 0 ? -1f : 1f),
                        anchors[i].localScale.y,
                        anchors[i].localScale.z);
                }
            }
        }

        // JSON keys
        public const string storageTypeKey = "storagetype";
        public const string storedAmountKey = "storedamount";

        [Header("Storage")]
        [SerializeField] private StorageLayer[] storageLayers;
        [SerializeField] private GameObject hayBalePrefab;
        [SerializeField] private GameObject strawBalePrefab;
        [SerializeField] private float unitsPerFillObject;
        [SerializeField] private Image storedAmountFillImage;
        [SerializeField] private TextMeshProUGUI storedAmountText;

        [SerializeField] private int maxCapacity = 30;

        protected SavableEnum<StorageType> storedType = new SavableEnum<StorageType>(storageTypeKey, StorageType.NONE);
        protected SavableInt storedAmount = new SavableInt(storedAmountKey);

        /// <summary>
        /// Currently stored type
        /// </summary>
        public StorageType StoredType { get { return storedType.EnumValue; } }

        /// <summary>
        /// Currently stored amount
        /// </summary>
        public int StoredAmount { get { return storedAmount.value; } }

        /// <summary>
        /// How much more can be stored
        /// </summary>
        public int CapacityLeft { get { return Get_MaxCapacity() - StoredAmount; } }

        private ActionToken showHayToken, showStrawToken;

        /// <summary>
        /// Bale objects per layer and anchor, mirroring storageLayers; null until do_SetBales first
        /// runs, and do_UpdateStoredAmount needs it set.
        /// </summary>
        private GameObject[][] storedBales;

        #region Public interface

        protected override void Start()
        {
            base.Start();

            for (int i = 0; i < storageLayers.Length; i++)
            {
                storageLayers[i].Do_ShuffleOrder();
                // Offsets add to the current anchor transform, so each call moves the anchors
                // again and may mirror them again.
                storageLayers[i].Do_OffsetAnchors();
            }

            // Add listener
            GridBuilding.onShowInterior.AddListener(on_ShowInterior);
        }

        /// <summary>
        /// Gets the capacity of this storage
        /// </summary>
        public int Get_MaxCapacity()
        {
            // Each of the two storage buffs adds 25% to the base; e.g. base 30 gives 30 with no
            // buff, 38 with one buff (37.5 rounded) and 45 with both.
            float multiplier = 1f;

            // Check if there are any unlocks that increase the capacity
            var unlockManager = UnlockManager.Instance;
            if (unlockManager.Get_HasBuff(BuffType.Boost_StorageCapacity1))
            {
                multiplier += 0.25f;
            }

            if (unlockManager.Get_HasBuff(BuffType.Boost_StorageCapacity2))
            {
                multiplier += 0.25f;
            }

            int converted = Mathf.RoundToInt(maxCapacity * multiplier);
            return converted;
        }

        public override bool Get_HasContextWindow()
        {
            return true;
        }

        public override void Do_ShowContextWindow()
        {
            WindowManager.Instance.Do_AddWindow<Window_Storage>(false).Do_SetWindow(this);
        }
        
        public bool Do_AddResource(int amount)
        {
            // Only a full store is refused; a partial add is clamped to capacity by
            // do_UpdateStoredAmount and still returns true, e.g. 28 + 5 with capacity 30 stores
            // 30.
            if (StoredAmount >= Get_MaxCapacity())
            {
                return false;
            }

            do_UpdateStoredAmount(StoredAmount + amount);

            // Invoke on resource change
            ResourceUI.Instance.On_ResourceUpdated(StoredType);

            return true;
        }

        public bool Do_SubtractResource(int amount)
        {
            // Refuses when the amount held is smaller than requested, so the stored amount never
            // goes below zero here.
            if (StoredAmount < amount)
            {
                return false;
            }

            do_UpdateStoredAmount(StoredAmount - amount);

            // Invoke on resource change
            ResourceUI.Instance.On_ResourceUpdated(StoredType);

            return true;
        }

        public void Do_ChangeStorageType(StorageType toType)
        {
            storedType.EnumValue = toType;
            // Switching type rebuilds the bales with the new prefab and empties the store.
            do_SetBales();

            do_UpdateStoredAmount(0);
        }

        public override void Do_SelfDestruct()
        {
            // Clear from managers
            ActionToken.Do_Return(ref showHayToken);
            ActionToken.Do_Return(ref showStrawToken);

            base.Do_SelfDestruct();
        }

        public void Do_FixStorage()
        {
            // Brings type and amount into agreement: an empty store loses its type, and a filled
            // store with no type is treated as straw. Bales and display are then rebuilt.
            if (StoredAmount == 0)
            {
                // Reset the storage type to none
                storedType.EnumValue = StorageType.NONE;
            }
            else if (storedType.EnumValue == StorageType.NONE)
            {
                // Has items stored but no type. Set to default
                storedType.EnumValue = StorageType.Straw;
            }

            do_SetBales();

            do_UpdateStoredAmount(storedAmount.value);
        }
        #endregion

        protected override void on_ReadFinished()
        {
            base.on_ReadFinished();

            // Bales and display are rebuilt from the type and amount just read.
            do_SetBales();

            do_UpdateStoredAmount(StoredAmount);
        }

        private void do_SetBales()
        {
            // Remove current bales
            if (storedBales != null)
            {
                for (int i = 0; i < storedBales.Length; i++)
                {
                    for (int k = 0; k < storedBales[i].Length; k++)
                    {
                        Destroy(storedBales[i][k]);
                    }
                }
            }

            // Hay uses the hay prefab; any other type, including NONE, uses the straw prefab.
            var refBale = StoredType == StorageType.Hay ? hayBalePrefab : strawBalePrefab;
            storedBales = new GameObject[storageLayers.Length][];

            // Create new
            for (int i = 0; i < storedBales.Length; i++)
            {
                storedBales[i] = new GameObject[storageLayers[i].anchors.Length];
                for (int k = 0; k < storedBales[i].Length; k++)
                {
                    storedBales[i][k] = Instantiate(refBale, storageLayers[i].anchors[k]);
                    // Non-straw bales get a random spin about x.
                    if (StoredType != StorageType.Straw)
                    {
                        storedBales[i][k].transform.localEulerAngles = new Vector3(Random.Range(0f, 360f), 0, 0);
                    }
                }
            }
        }

        private void do_UpdateStoredAmount(int amount)
        {
            int maxCapacity = Get_MaxCapacity();
            // Clamped to 0..capacity, so callers may pass out-of-range totals.
            storedAmount.value = Mathf.Clamp(amount, 0, maxCapacity);

            // Update storage screen
            storedAmountText.text = string.Format("{0} / {1}", StoredAmount, maxCapacity);
            storedAmountFillImage.fillAmount = (float)StoredAmount / maxCapacity;

            // Each bale stands for unitsPerFillObject units, and a part-filled one shows as whole;
            // e.g. 5 units at 2 per bale lights 3 bales, counting through layers and anchors in
            // order.
            int amountDisplayed = Mathf.CeilToInt((float)StoredAmount / unitsPerFillObject);
            int amountIterated = 0;

            for (int i = 0; i < storedBales.Length; i++)
            {
                for (int k = 0; k < storedBales[i].Length; k++)
                {
                    storedBales[i][k].SetActive(amountIterated < amountDisplayed);

                    // Next bale
                    amountIterated++;
                }
            }
        }

        private void on_ShowInterior(bool show)
        {
            // Hiding the interior returns both tokens; showing refreshes them, so the hay and
            // straw displays stay requested only while the interior is visible.
            if (!show)
            {
                ActionToken.Do_Return(ref showHayToken);
                ActionToken.Do_Return(ref showStrawToken);
                return;
            }

            ResourceUI.Instance.showHayTokens.Do_RefreshToken(ref showHayToken);
            ResourceUI.Instance.showStrawTokens.Do_RefreshToken(ref showStrawToken);
        }
    }
}
