using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Telrevia.Unity.Auth.Models
{
    /// <summary>
    /// Unity serializes these public fields by name, so renaming one drops values already saved in
    /// scenes or assets unless FormerlySerializedAs is added.
    /// </summary>
    [Serializable]
    public class ClientInfo
    {
        /// <summary>
        /// The OAuthClientId
        /// </summary>
        [SerializeField] public string clientId;

        /// <summary>
        /// The base RedirectUri for this OAuthClientId
        /// </summary>
        [SerializeField] public string baseUrl;

        /// <summary>
        /// The Uri the App will use to capture the 'RedirectDone' message
        /// </summary>
        [SerializeField] public string AppRedirectUri;

        /// <summary>
        /// The scopes for this clientId
        /// </summary>
        [SerializeField] public string Scope;

    }

}
