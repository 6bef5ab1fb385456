using System;

namespace Telrevia.Unity.Auth.Models
{
    /// <summary>
    /// A custom return type for a successful login
    /// </summary>
    public class LoginInfo : ILoginInfo
    {
        /// <summary>
        /// The accessToken from the IDP
        /// </summary>
        public string? AccessToken { get; set; }

        /// <summary>
        /// Contains basic profile information for the loggedIn user.
        /// </summary>
        public UserInfoModel? UserInfo { get; set; }
    }

    /// <summary>
    /// Variant for a caller-chosen user info type; unlike LoginInfo it does not implement
    /// ILoginInfo.
    /// </summary>
    public class LoginInfo<TUserInfo>
    {
        /// <summary>
        /// The accessToken from the IDP
        /// </summary>
        public string? AccessToken { get; set; }

        /// <summary>
        /// Contains basic profile information for the loggedIn user.
        /// </summary>
        public TUserInfo? UserInfo { get; set; }

    }

    /// <summary>
    /// Separate type so callers can catch the offline case apart from other failures.
    /// </summary>
    public class OfflineException : Exception
    {
        public OfflineException() { }

        public OfflineException(string message) : base(message) { }

        public OfflineException(string message, Exception inner) : base(message, inner) { }
    }
}
