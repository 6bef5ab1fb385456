/*
 * Holds the logged-in user's LoginInfo and UserNode. Both stay unset until SetupInstance stores
 * them, and a later call overwrites them.
 */
using Telrevia.DataCraft.NodeModels;
using Telrevia.Unity.Auth.Models;
using UnityEngine;

namespace SELTAVEL.PortfolioApp
{
    public class PortfolioInstance : SingletonMonoBehaviour<PortfolioInstance>
    {
        public LoginInfo LoginInfo { get; private set; }
        public UserNode UserNode { get; private set; }

        public void SetupInstance(LoginInfo loginInfo, UserNode userNode)
        {
            LoginInfo = loginInfo;
            UserNode = userNode;
        }
    }
}
