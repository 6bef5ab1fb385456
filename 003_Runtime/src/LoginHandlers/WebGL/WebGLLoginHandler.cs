/*
 * Takes access tokens pushed in from the page's JavaScript instead of requesting them. StartLogin
 * checks configuration, marks a pending first login and loads server info. Each pushed token goes
 * to the base class without a refresh token. Only the first token after StartLogin triggers
 * user-info login. JavaScript logout maps to Logout, and refresh errors are reported as a network
 * failure.
 */
using System;
using Telrevia.Unity.Auth.HttpClient;
using Telrevia.Unity.Auth.Interfaces;
using Telrevia.Unity.Auth.Models;
using Newtonsoft.Json;
using UnityEngine;

namespace Telrevia.Unity.Auth.LoginHandlers.WebGL
{
    public class WebGLLoginHandler : OauthHandlerBase, ILoginHandler
    {
        /// <summary>
        /// True from StartLogin until the first token arrives, so later token updates do not log in
        /// again.
        /// </summary>
        private bool firstLogin = false;
        
        public override void StartLogin()
        {
            if (ClientInfo == null)
            {
                throw new Exception("Call Configure first");
            }
            firstLogin = true;
            StartFlow();
        }

        private async Awaitable StartFlow()
        {
            await RetrieveServerInfoAsync();
        }
        
        public void OnNewJavascriptTokenReceived(string token)
        {
            NewAccessTokenReceived(new AccessTokenResponseModel() {AccessToken = token}, false);
             
            if (firstLogin)
            {
                GetUserInfoAndLoginAsync();
                firstLogin = false;
            }
        }

        public void OnJavascriptLogout()
        {
            Logout();
        }
	
        public void OnRefreshTokenError()
        {
            OnFailure.Invoke(FailureReason.NetworkError);
        }
    }
}
