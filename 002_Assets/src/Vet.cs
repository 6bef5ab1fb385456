/*
 * In Awake it fills its own RectTransform, its parent's RectTransform and its ContentSizeFitter
 * from the hierarchy, replacing any references assigned in the inspector.
 */
using MiriNor;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Vet : MonoBehaviour
    {
        [SerializeField]
        private RectTransform rect;
        [SerializeField]
        private RectTransform parentRect;
        [SerializeField]
        private ContentSizeFitter contentSizeFitter;

        private void Awake()
        {
            rect = GetComponent<RectTransform>();
            parentRect = transform.parent.GetComponent<RectTransform>();
            contentSizeFitter = GetComponent<ContentSizeFitter>();
        }
    }
}
