/*
 * Lists the reasons a login can fail, as passed to a login handler's OnFailure callback.
 */
using System.Text.Json;
using Newtonsoft.Json;
using Telrevia.Unity.Auth.HttpClient;
using Telrevia.Unity.Auth.Interfaces;
using Telrevia.Unity.Auth.Models;
using UnityEngine;
using UnityEngine.Networking;

namespace Telrevia.Unity.Auth.LoginHandlers
{
    public enum FailureReason
    {
        AccessDeniedByUser,
        NetworkError,
        TokenExpired,
        WebviewError,
        EarlyLoginAttemptFailed,
        LoginCancelled,
        SourceFailedToResolveCode,
        /// <summary>
        /// Network is an alias sharing NetworkError's underlying value, so the two compare equal.
        /// </summary>
        Network = NetworkError
    }

}
