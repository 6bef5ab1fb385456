/*
 * Defines the contract for a login handler: callers assign awaitable callbacks for login, logout,
 * token refresh and failure, then start a login with or without a ClientInfo, try an early
 * refresh, or log out.
 */
using System;
using Telrevia.Unity.Auth.LoginHandlers;
using Telrevia.Unity.Auth.Models;
using UnityEngine;

namespace Telrevia.Unity.Auth.Interfaces
{
    public interface ILoginHandler
    {
        Func<LoginInfo, Awaitable> OnLogin { get; set; }
        Func<Awaitable> OnLogout { get; set; }
        Func<string, Awaitable> OnAccessTokenRefreshed { get; set; }
        
        Func<FailureReason, Awaitable> OnFailure { get; set; }

        Type UserInfoType { get; set; }

        void StartLogin(ClientInfo clientInfo);
        void StartLogin();
        
        void Configure(ClientInfo clientInfo);
        
        Awaitable<bool> AttemptEarlyRefreshFlowAsync(ClientInfo clientInfo = null);
        void Logout();
    }
}
