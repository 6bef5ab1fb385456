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
        /// <summary>The user cancelled the login himself: nothing to show.</summary>
        LoginCancelled,
        /// <summary>The login source could not resolve the code it was given: ignored quietly.</summary>
        SourceFailedToResolveCode,
        Network = NetworkError
    }

}
