/*
 * Asks a subscription backend to claim a license for a store purchase. A MonoBehaviour in the
 * scene registers itself as a static singleton in Awake, and each claim method posts a JSON body
 * to a path under baseUrl through AsyncHttpClient, passing the caller's access token. Six variants
 * cover Apple, Android and test purchases, each for a single user or for a group; the group
 * variants add GroupId to the body. Each returns a tuple of success flag, status text and the
 * parsed ClaimLicenseResponse.
 */
using Telrevia.Unity.Auth.HttpClient;
using System;
using System.Net.Http;
using UnityEngine;

namespace Telrevia.Unity.Auth.Subscriptions
{
    /// <summary>
    /// String fields start empty, so a field missing from the reply reads as "" rather than null.
    /// </summary>
    public class ClaimLicenseResponse
    {
        public bool Success { get; set; }
        public string LicenseId { get; set; } = string.Empty;
        public string ProductId { get; set; } = string.Empty;
        /// <summary>
        /// Null when the reply carries no expiration date.
        /// </summary>
        public DateTime? ExpirationDate { get; set; }
        public string LicenseState { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
    }

    public class SubscriptionApi : MonoBehaviour
    {
        /// <summary>
        /// Serialized, so a value set on the component in the Inspector replaces this default.
        /// </summary>
        [SerializeField] private string baseUrl = "https://api.admin.bridge.example";
        /// <summary>
        /// Set in Awake; Instance is null until some SubscriptionApi component has woken.
        /// </summary>
        private static SubscriptionApi _instance;
        public static SubscriptionApi Instance => _instance;

        private void Awake()
        {
            // With several components, each later Awake logs this warning and then takes over as
            // Instance.
            if (_instance != null) Debug.LogWarning("There are multiple subscription api monobehaviors attached to the scene.");
            _instance = this;
        }

        /// <summary>
        /// The $$ raw string makes {{...}} interpolate while single braces stay literal JSON, and
        /// each value is placed between the quotes as given. The call needs
        /// AsyncHttpClient.Instance to be set.
        /// </summary>
        public async Awaitable<(bool Success, string Status, ClaimLicenseResponse? Licenses)> ClaimAppleUserLicense(string bridgeAccessToken, string appleOriginalTransactionId, string receipt) =>
            await AsyncHttpClient.Instance.PostJson<ClaimLicenseResponse>($"{baseUrl}/ClaimLicense/apple/user", $$"""
            {
                "AppleOriginalTransactionId": "{{appleOriginalTransactionId}}",
                "Receipt": "{{receipt}}"
            }
            """, bridgeAccessToken);

        public async Awaitable<(bool Success, string Status, ClaimLicenseResponse? Licenses)> ClaimAndroidUserLicense(string bridgeAccessToken, string purchaseToken, string productId, string packageName) =>
            await AsyncHttpClient.Instance.PostJson<ClaimLicenseResponse>($"{baseUrl}/ClaimLicense/android/user", $$"""
            {
                "PurchaseToken": "{{purchaseToken}}",
                "ProductId": "{{productId}}",
                "PackageName": "{{packageName}}"
            }
            """, bridgeAccessToken);

        /// <summary>
        /// The test route takes an order id and product id in place of store receipt data.
        /// </summary>
        public async Awaitable<(bool Success, string Status, ClaimLicenseResponse? Licenses)> ClaimTestUserLicense(string bridgeAccessToken, string orderId, string productId) =>
            await AsyncHttpClient.Instance.PostJson<ClaimLicenseResponse>($"{baseUrl}/ClaimLicense/test/user", $$"""
            {
                "OrderId": "{{orderId}}",
                "ProductId": "{{productId}}"
            }
            """, bridgeAccessToken);

        /// <summary>
        /// Group routes end in /group and add GroupId to the same body the user route sends.
        /// </summary>
        public async Awaitable<(bool Success, string Status, ClaimLicenseResponse? Licenses)> ClaimAppleGroupLicense(string bridgeAccessToken, string GroupId, string appleOriginalTransactionId, string receipt) =>
            await AsyncHttpClient.Instance.PostJson<ClaimLicenseResponse>($"{baseUrl}/ClaimLicense/apple/group", $$"""
            {
                "AppleOriginalTransactionId": "{{appleOriginalTransactionId}}",
                "GroupId": "{{GroupId}}",
                "Receipt": "{{receipt}}"
            }
            """, bridgeAccessToken);

        public async Awaitable<(bool Success, string Status, ClaimLicenseResponse? Licenses)> ClaimAndroidGroupLicense(string bridgeAccessToken, string GroupId, string purchaseToken, string productId, string packageName) =>
            await AsyncHttpClient.Instance.PostJson<ClaimLicenseResponse>($"{baseUrl}/ClaimLicense/android/group", $$"""
            {
                "PurchaseToken": "{{purchaseToken}}",
                "ProductId": "{{productId}}",
                "PackageName": "{{packageName}}",
                "GroupId": "{{GroupId}}"
            }
            """, bridgeAccessToken);

        public async Awaitable<(bool Success, string Status, ClaimLicenseResponse? Licenses)> ClaimTestGroupLicense(string bridgeAccessToken, string GroupId, string orderId, string productId) =>
            await AsyncHttpClient.Instance.PostJson<ClaimLicenseResponse>($"{baseUrl}/ClaimLicense/test/group", $$"""
            {
                "OrderId": "{{orderId}}",
                "ProductId": "{{productId}}",
                "GroupId": "{{GroupId}}"
            }
            """, bridgeAccessToken);
    }
}
