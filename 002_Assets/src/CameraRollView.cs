/*
 * Builds the camera roll grid: ClearItems destroys every child of the grid container, and callers
 * then add an open-camera button and one PhotoEntry per photo. Each entry gets its texture and a
 * click callback that hands the caller's context object back.
 */
using System;
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class CameraRollView : MonoBehaviour
    {
        [SerializeField] private MH_ButtonColored      openCameraButtonPrefab;
        [SerializeField] private PhotoEntry             photoEntryPrefab;
        [SerializeField] private GameObject             itemGridContainer;

        public void ClearItems()
        {
            foreach (Transform child in itemGridContainer.transform)
                Destroy(child.gameObject);
        }

        public void AddOpenCameraButtonItem()
        {
            MH_ButtonColored openCameraButton = Instantiate(openCameraButtonPrefab, itemGridContainer.transform);
            // Pressing the button calls OpenCamera on the CameraRollController singleton.
            openCameraButton.onInteracted.AddListener(SingletonMonoBehaviour<CameraRollController>.Instance.OpenCamera);
        }

        public void AddPhotoEntry<TContext>(Texture2D photoTexture, TContext target, Action<TContext> onClick)
        {
            PhotoEntry newEntry = Instantiate(photoEntryPrefab, itemGridContainer.transform);
            newEntry.SetPhoto(photoTexture);
            newEntry.SetClickCallback(target, onClick);
        }
    }
}
