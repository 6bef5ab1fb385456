/*
 * Runs an OAuth device authorization login. StartLogin checks configuration and starts an
 * asynchronous flow that loads server metadata, tries the stored refresh token, and otherwise
 * requests a device code. The verification URI and user code go to ShowDeviceCodeFunction so the
 * UI can show them. The token endpoint is then polled until it issues tokens, denies access,
 * expires or fails. Expiry restarts the device flow as a retry, success and refresh both finish
 * through GetUserInfoAndLoginAsync, and failures go to OnFailure with a reason.
 */
using System;
using System.Security.Cryptography;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Telrevia.Unity.Auth.HttpClient;
using Telrevia.Unity.Auth.Interfaces;
using Telrevia.Unity.Auth.Models;
using UnityEngine;
using UnityEngine.Events;

namespace Telrevia.Unity.Auth.LoginHandlers.Device
{
    public class DeviceFlowLoginHandler : OauthHandlerBase, ILoginHandler
    {
        /// <summary>
        /// Listeners get the verification URI, the user code, and true when the code replaces an
        /// expired one.
        /// </summary>
        [SerializeField]
        public UnityEvent<string, string, bool> ShowDeviceCodeFunction;


        /// <summary>
        /// Maps the JSON body of the device authorization response; Interval is in seconds and sets
        /// the polling delay.
        /// </summary>
        public class DeviceFlowApiResponse
        {
            [JsonPropertyName("device_code")]
            public string DeviceCode {
                get;
                set;
            }
            
            [JsonPropertyName("user_code")]
            public string UserCode {
                get;
                set;
            }
            
            [JsonPropertyName("verification_uri")]
            public string VerificationUri {
                get;
                set;
            }
            
            [JsonPropertyName("interval")]
            public int Interval {
                get;
                set;
            }
            
            [JsonPropertyName("expires_in")]
            public long ExpiresIn {
                get;
                set;
            }
        }

        /// <summary>
        /// Throws until ClientInfo is set; StartFlow is not awaited, so this returns at once and
        /// the outcome arrives later through the login or failure path.
        /// </summary>
        public override void StartLogin()
        {
            if (ClientInfo == null)
            {
                throw new Exception("Call Configure first");
            }

            Debug.Log("Starting device flow login handler");
            StartFlow();
        }
        
        private async Awaitable StartFlow()
        {
            // if we have a refresh token => refresh, else, device flow
            await RetrieveServerInfoAsync();
            string refreshToken = GetStoredRefreshToken();
            // With no stored refresh token the user must authorize this device; a refresh that
            // fails also falls back to the device flow.
            if (string.IsNullOrEmpty(refreshToken))
            {
                await StartDeviceFlow();
            }
            else
            {
                var refreshedSession = await RefreshToken(refreshToken);
                if (refreshedSession)
                {
                    await GetUserInfoAndLoginAsync();
                }
                else
                {
                    await StartDeviceFlow();
                }
            }

        }

        private async Awaitable StartDeviceFlow(bool isRetry = false)
        {
            // request device code
            var codeRequestForm = new WWWForm();
            codeRequestForm.AddField("client_id", ClientInfo.clientId);
            codeRequestForm.AddField("scope", ClientInfo.Scope);
            var deviceCodeResendResult = await AsyncHttpClient.Instance.PostFormData<DeviceFlowApiResponse>(WellKnownModel.DeviceAuthorizationEndpoint, codeRequestForm);
            // A failed request or an empty body ends the login as a network error before any code
            // is shown.
            if (!deviceCodeResendResult.Success || deviceCodeResendResult.Result == null)
            {
                Debug.LogError("Device authorization request failed");
                await OnFailure(FailureReason.NetworkError);
                return;
            }
            ShowDeviceCodeFunction.Invoke(deviceCodeResendResult.Result.VerificationUri, deviceCodeResendResult.Result.UserCode, isRetry);
            await DoPolling(deviceCodeResendResult.Result);
        }

        private async Awaitable DoPolling(DeviceFlowApiResponse tokenInfo)
        {
            // poll server with device code
            bool done = false;
            // Seconds become milliseconds for Task.Delay, e.g. an interval of 5 gives 5000 ms.
            int interval = tokenInfo.Interval * 1000;
            Debug.Log($"Polling with interval: {interval}");
            while (!done)
            {
                var codeRequestForm = new WWWForm();
                codeRequestForm.AddField("client_id", ClientInfo.clientId);
                codeRequestForm.AddField("device_code", tokenInfo.DeviceCode);
                codeRequestForm.AddField("scope", ClientInfo.Scope);
                // The standard device code grant type, telling the token endpoint to exchange the
                // device code once the user has approved it.
                codeRequestForm.AddField("grant_type", "urn:ietf:params:oauth:grant-type:device_code");
                var apiResult = await AsyncHttpClient.Instance.PostFormData<AccessTokenResponseModel>(WellKnownModel.TokenEndpoint, codeRequestForm);
                if (apiResult.Success)
                {
                    done = true;
                    NewAccessTokenReceived(apiResult.Result, true);
                    await GetUserInfoAndLoginAsync();
                    break;
                }
                else if (apiResult.Result.Error == "slow_down")
                {
                    Debug.Log("Slowing down.");
                    interval = interval + 1000;
                }
                else if (apiResult.Result.Error == "access_denied")
                {
                    Debug.LogError("The user has denied access");
                    done = true;
                    await OnFailure(FailureReason.AccessDeniedByUser);
                }
                else if (apiResult.Result.Error == "expired_token")
                {
                    Debug.Log("Device token expired, retrying.");
                    done = true;
                    // Requests a fresh device code with isRetry true so the UI can show it as a
                    // replacement; it is not awaited, so this loop ends while the new flow runs.
                    StartDeviceFlow(true);
                }
                else if (!string.IsNullOrEmpty(apiResult.Result.Error) && apiResult.Result.Error != "authorization_pending")
                {
                    Debug.LogError($"Token request failed: {apiResult.Result.Error}");
                    done = true;
                    await OnFailure(FailureReason.TokenExpired);
                }

                // Also runs once after a terminal branch sets done, before the loop condition
                // stops polling.
                await Task.Delay(interval);
            }
        }
    }
}
