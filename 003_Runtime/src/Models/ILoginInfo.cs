using Telrevia.Unity.Auth.LoginHandlers;

namespace Telrevia.Unity.Auth.Models
{
    public interface ILoginInfo
    {
        /// <summary>
        /// Storing access token will allow auto login if it has not expired. Otherwise will need to go re-login.
        /// </summary>
        string AccessToken { get; set; }

        /// <summary>
        /// User details are kept alongside the access token they belong to.
        /// </summary>
        UserInfoModel UserInfo { get; set; }
    }
}
