using System;
using System.Net;
using Telrevia.Unity.Auth.Interfaces;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System.Text.Json;


namespace Telrevia.Unity.Auth.HttpClient
{
    /// <summary>
    /// Wraps UnityWebRequest, resuming once per frame until each request finishes. Failures are
    /// logged and returned, never thrown.
    /// </summary>
    public class AsyncHttpClient
    {
        private static AsyncHttpClient _instance;

        /// <summary>
        /// Singleton instance of AsyncHttpClient.
        /// </summary>
        public static AsyncHttpClient Instance
        {
            get
            {
                // Created lazily without locking. UnityWebRequest is used from the main thread
                // anyway.
                if (_instance == null)
                {
                    _instance = new AsyncHttpClient();
                }

                return _instance;
            }
        }

        private AsyncHttpClient()
        {
        }

        #region EnhancedDataClient_Implementation
        
        /// <summary>
        /// Sends a GET request to the specified URL with strongly typed deserialization.
        /// </summary>
        /// <typeparam name="T">The type to deserialize the response to. Must be a reference type.</typeparam>
        /// <param name="url">The URL to send the GET request to.</param>
        /// <param name="bearerToken">Optional Bearer token for authorization.</param>
        /// <returns>An awaitable task that returns an ApiResult containing the strongly typed result, success status, status code, and body.</returns>
        public async Awaitable<ApiResult<T>> Get<T>(string url, string bearerToken = "") where T : class
        {
            var response = await Get(typeof(T), url, bearerToken);
            // The non-generic overload builds ApiResult<T> from typeof(T), so this cast matches.
            return response as ApiResult<T>;
        }

        /// <summary>
        /// Sends a GET request to the specified URL with dynamic type deserialization.
        /// </summary>
        /// <param name="resultType">The type to deserialize the response to.</param>
        /// <param name="url">The URL to send the GET request to.</param>
        /// <param name="bearerToken">Optional Bearer token for authorization.</param>
        /// <returns>An awaitable task that returns an ApiResult containing the deserialized result, success status, status code, and body.</returns>
        public async Awaitable<IApiResult> Get(Type resultType, string url, string bearerToken = "")
        {
            try
            {
                using var request = UnityWebRequest.Get(url);
                if (!string.IsNullOrEmpty(bearerToken))
                {
                    request.SetRequestHeader("authorization", "Bearer " + bearerToken);
                }

                var operation = request.SendWebRequest();
                while (!operation.isDone)
                {
                    await Awaitable.NextFrameAsync();
                }

                // A failed request is logged but not returned early. Status code, error and body
                // are still filled in below.
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("Failed: " + request.error);
                }

                object result = null;
                // Deserialized only on success with a non-empty body; otherwise Result stays null.
                // A parse exception goes to the outer catch, which sets only ErrorMessage, leaving
                // Success false and StatusCode 0.
                if (request.result == UnityWebRequest.Result.Success && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    result = System.Text.Json.JsonSerializer.Deserialize(request.downloadHandler.text, resultType);
                }
                // resultType must be a reference type to satisfy ApiResult's class constraint.
                var apiResult = Activator.CreateInstance(typeof(ApiResult<>).MakeGenericType(resultType)) as IApiResult;
                apiResult.StatusCode = request.responseCode;
                apiResult.ErrorMessage = request.error;
                apiResult.Success = request.result == UnityWebRequest.Result.Success;
                apiResult.Body = request.downloadHandler.text;
                apiResult.Result = result;

                return apiResult;
            }
            catch (Exception ex)
            {
                Debug.LogError("Get " + url + " failed: " + ex.Message);
                var failed = Activator.CreateInstance(typeof(ApiResult<>).MakeGenericType(resultType)) as IApiResult;
                failed.ErrorMessage = ex.Message;
                return failed;
            }
        }
        
        /// <summary>
        /// Returns the body whether or not the request succeeded, and null only when an exception
        /// was thrown.
        /// </summary>
        public async Awaitable<string> Get(string url, string bearerToken = "")
        {
            try
            {
                using var request = UnityWebRequest.Get(url);
                
                if (!string.IsNullOrEmpty(bearerToken))
                {
                    request.SetRequestHeader("authorization", "Bearer " + bearerToken);
                }

                var operation = request.SendWebRequest();
            
                // Wait for the request to complete
                while (!operation.isDone)
                {
                    await Awaitable.NextFrameAsync();
                }

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("Failed: " + request.error);
                }

                return request.downloadHandler.text;
            }
            catch (Exception ex)
            {
                Debug.LogError("Get " + url + " failed: " + ex.Message);
                return null;
            }
        }
        
        /// <summary>
        /// Deserializes with Newtonsoft, which ignores System.Text.Json's JsonPropertyName. On HTTP
        /// failure, response carries the error body; on success it is empty and only result carries
        /// data.
        /// </summary>
        public async Awaitable<(bool success, string response, T result)> PostJson<T>(string url, string body, string bearerToken = "")
        {
            try
            {
    
                using var request = UnityWebRequest.Post(url, body, "application/json");
                if (!string.IsNullOrEmpty(bearerToken))
                {
                    request.SetRequestHeader("authorization", "Bearer " + bearerToken);
                }

                var operation = request.SendWebRequest();

                // Wait for the request to complete
                while (!operation.isDone)
                {
                    await Awaitable.NextFrameAsync();
                }

                if (request.result != UnityWebRequest.Result.Success)
                {
                    return (false, request.downloadHandler.text, default(T));
                }
                else
                {
                    T result =  Newtonsoft.Json.JsonConvert.DeserializeObject<T>(request.downloadHandler.text);
                    return (true, String.Empty, result);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Post " + url + " failed: " + ex.Message);
                return (false, null, default(T));
            }
        }
        
        /// <summary>
        /// Sends a POST request to the specified URL with form data.
        /// </summary>
        /// <param name="url">The URL to send the POST request to.</param>
        /// <param name="form">The form data to send in the POST request.</param>
        /// <param name="bearerToken">Optional Bearer token for authorization.</param>
        public async Awaitable<string> Post(string url, WWWForm form, string bearerToken = "")
        {
            try
            {
    
                using var request = UnityWebRequest.Post(url, form);
                if (!string.IsNullOrEmpty(bearerToken))
                {
                    request.SetRequestHeader("authorization", "Bearer " + bearerToken);
                }

                var operation = request.SendWebRequest();

                // Wait for the request to complete
                while (!operation.isDone)
                {
                    await Awaitable.NextFrameAsync();
                }

               return request.downloadHandler.text;
            }
            catch (Exception ex)
            {
                Debug.LogError("Post " + url + " failed: " + ex.Message);
                return null;
            }
        }
        
        /// <summary>
        /// Asynchronously sends a POST request with form data and preserves the response body even when the request fails.
        /// </summary>
        /// <typeparam name="T">The type to deserialize the response to, must be a reference type.</typeparam>
        /// <param name="url">The URL to send the request to.</param>
        /// <param name="form">The WWWForm containing the data to send in the request.</param>
        /// <param name="bearerToken">Optional Bearer token for authorization. If provided, it will be set in the "Authorization" header as "bearer ".</param>
        /// <returns>An ApiResult containing the deserialized response, HTTP status code, and others.</returns>
        public async Awaitable<ApiResult<T>> PostFormData<T>(string url, WWWForm form, string bearerToken = "") where T : class
        {
            try
            {
    
                using var request = UnityWebRequest.Post(url, form);
                if (!string.IsNullOrEmpty(bearerToken))
                {
                    // HTTP header names are case-insensitive, so this matches the lowercase header
                    // used by the other methods.
                    request.SetRequestHeader("Authorization", "bearer " + bearerToken);
                }

                var operation = request.SendWebRequest();

                // Wait for the request to complete
                while (!operation.isDone)
                {
                    await Awaitable.NextFrameAsync();
                }
                
                T result = null;
                // The body is parsed even for failed requests, so error JSON still reaches Result.
                try
                {
                    result = System.Text.Json.JsonSerializer.Deserialize<T>(request.downloadHandler.text);
                }
                catch (System.Text.Json.JsonException ex)
                {
                    Debug.LogError("Post " + url + " parse failed: " + ex.Message);
                    // An empty or unparsable body yields a fresh T, so T needs a public
                    // parameterless constructor. Only JsonException is handled here.
                    result = Activator.CreateInstance<T>();
                }

                return new ApiResult<T>{StatusCode = request.responseCode, Result = result, Success = request.result == UnityWebRequest.Result.Success, Body = request.downloadHandler.text};
            }
            catch (Exception ex)
            {
                Debug.LogError("Post " + url + " failed: " + ex.Message);
                // Success false and StatusCode 0, but Result is a new T, so callers can read its
                // members without a null check.
                return new ApiResult<T>{ErrorMessage = ex.Message, Result = Activator.CreateInstance<T>()};
            }
        }
        #endregion

        /// <summary>
        /// Setting Result through the interface with a value of another type stores null.
        /// </summary>
        public class ApiResult<T>: IApiResult where T:class
        {
            public bool Success { get; set; }
            public long StatusCode { get; set; }
            public string ErrorMessage { get; set; }
            public string Body { get; set; }
            public T Result { get; set; }

            object IApiResult.Result
            {
                get => Result;
                set => Result = value as T;
            }
        }
        
        public interface IApiResult
        {
            bool Success { get; set; }
            long StatusCode { get; set; }
            string ErrorMessage { get; set; }
            string Body { get; set; }
            object Result { get; set; }
        }
    }
}
