/*
 * Chooses, starts and tracks a login through one of four serialized handler components, and
 * remembers the last successful method in PlayerPrefs. Do_LogIn either resumes the stored method
 * or opens the chooser window, passing on the completion callback. Each path that starts a login
 * activates only that handler's GameObject, wires its callbacks, then calls StartLogin. A
 * successful login stores LoginInfo, passes the access token to the data client and saves the
 * type. Failures reset the handlers and reopen the chooser, while Do_LogOut clears the saved type
 * and loads the menu scene.
 */
using MiriNor;

using Telrevia.Unity.Auth.LoginHandlers.ExternalBrowser;
using Telrevia.Unity.Auth.LoginHandlers.UniWebView;
using Telrevia.Unity.Auth.LoginHandlers.Password;
using Telrevia.Unity.Auth.LoginHandlers;
using Telrevia.Unity.Auth.Models;
using Telrevia.Unity.Auth.Interfaces;
using Telrevia.Unity.Auth.LoginHandlers.Device;
using Telrevia.DataCraft.Unity;

using System;
using System.Collections.Generic;
using UnityEngine;

namespace SELTAVEL
{
	public class LoginStarter : Singleton<LoginStarter>
	{
		/// <summary>
		/// Update runs actions queued here, at most one per frame.
		/// </summary>
		private Queue<Action> mainThreadDispatcherQueue = new Queue<Action>();

		[SerializeField]
		private ClientInfo clientInfo;
		[SerializeField]
		private BackendManager.BackendType backendType;

		public BackendManager.BackendType BackendType { get => backendType; }

		[SerializeField]
		private UniWebViewLoginHandler uwvLogin;
		[SerializeField]
		private PasswordGrantLoginHandler pwfLogin;
		[SerializeField]
		private DeviceFlowLoginHandler dvfLogin;
		[SerializeField]
		private ExternalBrowserLoginHandler exbLogin;

		/// <summary>
		/// Set only on a successful login, and cleared on logout or on a failure that is not a
		/// cancel; isLoggedIn just tests it for null.
		/// </summary>
		public LoginInfo loginInfo { get; private set; }

		public bool isLoggedIn => loginInfo != null;

		/// <summary>
		/// PlayerPrefs key holding the int value of the last login type that succeeded.
		/// </summary>
		public const string loginTypeKey = "logintype";

		private ILoginHandler currentLoginHandler;

		private LoginType currentLoginType;

		/// <summary>
		/// These numbers are stored in PlayerPrefs, so changing them would make saved values map to
		/// a different method; for example, DeviceFlow is saved as 3.
		/// </summary>
		public enum LoginType
		{
			NONE = 0,
			UniWebView = 1,
			ExternalBrowser = 2,
			DeviceFlow = 3,
			PasswordFlow = 4,
		}

		protected override void Awake()
		{
			base.Awake();

			// Handlers ask for UI through these events, and the listeners open the matching
			// windows.
			pwfLogin.ShowLoginFormFunction.AddListener(on_ShowPasswordFlow);
			dvfLogin.ShowDeviceCodeFunction.AddListener(on_ShowDeviceFlow);
		}

		public void Do_LogIn(Action onLoggedIn)
		{
			bool hasLoggedIn = get_PreviousLoginHandler(out LoginType loginType, out ILoginHandler loginHandler);

			Debug.Log($"Has logged in = {hasLoggedIn}, using {loginType}");

			if (loginType == LoginType.NONE)
				hasLoggedIn = false;

			// No stored type, NONE, or a type rejected by get_PreviousLoginHandler all end here,
			// and onLoggedIn is handed on to the chooser window.
			if (!hasLoggedIn)
			{
				//a new handler needs to be picked

				WindowManager.Instance.Do_AddWindow<Window_Menu_Login_Choose>(false)
					.Do_SetWindow(onLoggedIn);

				return;
			}

			// Order matters: the handler's GameObject is activated and its callbacks set before
			// StartLogin, so results reach on_LoggedIn and on_LoginFailure.
			do_SetLoginType(loginType);

			do_PrepareLoginHandler(loginHandler, onLoggedIn);

			loginHandler.StartLogin(clientInfo);
		}
		/// <summary>
		/// loginType must be one of the four handler types, because the handler that is found is
		/// used with no null check.
		/// </summary>
		public void Do_LogIn(LoginType loginType, Action onLoggedIn)
		{
			do_SetLoginType(loginType);

			get_LoginHandler(loginType, out ILoginHandler loginHandler);

			do_PrepareLoginHandler(loginHandler, onLoggedIn);

			loginHandler.StartLogin(clientInfo);
		}

		public void Do_LogOut()
		{
			// Deleting the key makes the next Do_LogIn open the chooser instead of resuming.
			PlayerPrefs.DeleteKey(loginTypeKey);

			loginInfo = null;

			if (currentLoginHandler != null)
				currentLoginHandler.Logout();

			SessionManager.Do_LogOut();

			SceneLoader.Do_LoadScene(SceneLoader.menuScene);
		}

		private bool get_PreviousLoginHandler(out LoginType loginType, out ILoginHandler loginHandler)
		{
			if(!PlayerPrefs.HasKey(loginTypeKey))
			{
				loginType = LoginType.NONE;
				loginHandler = null;
				return false;
			}

			int typeID = PlayerPrefs.GetInt(loginTypeKey);

			loginType = (LoginType)typeID;

			if(loginType == LoginType.NONE)
			{
				loginHandler = null;
				return false;
			}

			if(loginType == LoginType.DeviceFlow)
			{
				loginHandler = dvfLogin;
				return true;
			}

			// Get_PreferredLoginType returns DeviceFlow, which is handled above, so every other
			// stored type reaches this mismatch, is logged and is treated as no previous login.
			LoginType prefLogin = Get_PreferredLoginType();

			if (loginType != prefLogin)
			{
				Debug.LogError($"{loginType} instead of {prefLogin}");

				loginType = LoginType.NONE;
				loginHandler = null;
				return false;
			}

			get_LoginHandler(loginType, out loginHandler);

			return true;
		}

		private bool get_LoginHandler(LoginType loginType, out ILoginHandler loginHandler)
		{
			switch (loginType)
			{
				case LoginType.UniWebView:
					loginHandler = uwvLogin;
					return true;
				case LoginType.PasswordFlow:
					loginHandler = pwfLogin;
					return true;
				case LoginType.DeviceFlow:
					loginHandler = dvfLogin;
					return true;
				case LoginType.ExternalBrowser:
					loginHandler = exbLogin;
					return true;
				default:
					Debug.LogError(loginType);
					loginHandler = null;
					return false;
			}
		}

		private void do_SetLoginType(LoginType loginType)
		{
			currentLoginType = loginType;

			// Only the handler matching loginType stays active; NONE deactivates all four.
			uwvLogin.gameObject.SetActive(loginType == LoginType.UniWebView);
			pwfLogin.gameObject.SetActive(loginType == LoginType.PasswordFlow);
			dvfLogin.gameObject.SetActive(loginType == LoginType.DeviceFlow);
			exbLogin.gameObject.SetActive(loginType == LoginType.ExternalBrowser);
		}
		private void do_PrepareLoginHandler(ILoginHandler loginHandler, Action onLoggedIn)
		{
			currentLoginHandler = loginHandler;

			// Assigning replaces any callbacks left by an earlier login on the same handler, and
			// the lambdas capture onLoggedIn so that both success and the later chooser continue
			// with the caller's callback.
			loginHandler.OnLogin = info => on_LoggedIn(info, onLoggedIn); 
			loginHandler.OnAccessTokenRefreshed = on_TokenRefreshed;
			loginHandler.OnFailure = reason => on_LoginFailure(reason, onLoggedIn);
			loginHandler.OnLogout = on_Logout;
		}

		private void on_ShowPasswordFlow(PasswordGrantLoginHandler.LoginSubmittedCallback callback, bool isRetry)
		{
			WindowManager.Instance.Do_AddWindow<Window_Menu_Login_PasswordFlow>(false)
				.Do_SetWindow(callback, isRetry);
		}

		private void on_ShowDeviceFlow(string verificationUri, string userCode, bool isRetry)
		{
			WindowManager.Instance.Do_AddWindow<Window_Menu_Login_DeviceFlow>(false)
				.Do_SetWindow(verificationUri, userCode);
		}

		private async Awaitable on_LoggedIn(LoginInfo loginInfo, Action onLoggedIn)
		{
			this.loginInfo = loginInfo;

			MHDataCraftClient.Instance.UpdateAccessToken(loginInfo.AccessToken);

			// Saved only after success, so a failed attempt never becomes the resumed method.
			PlayerPrefs.SetInt(loginTypeKey, Convert.ToInt32(currentLoginType));

			onLoggedIn?.Invoke();

			await Awaitable.NextFrameAsync();
		}

		private async Awaitable on_TokenRefreshed(string newToken)
		{
			// A refresh that arrives while not logged in is ignored.
			if (loginInfo == null)
				return;

			loginInfo.AccessToken = newToken;
			MHDataCraftClient.Instance.UpdateAccessToken(newToken);

			await Awaitable.NextFrameAsync();
		}

		private async Awaitable on_LoginFailure(Telrevia.Unity.Auth.LoginHandlers.FailureReason reason, Action onLoggedIn)
		{
			// Continues on Unity's main thread before the GameObject and window calls below.
			await Awaitable.MainThreadAsync();

			// This reason returns without logging; LoginCancelled is logged but also keeps the
			// current state and windows.
			if (reason == Telrevia.Unity.Auth.LoginHandlers.FailureReason.SourceFailedToResolveCode)
				return;

			Debug.Log("Logging in or token refresh failed because of: " + reason.ToString());

			if (reason == Telrevia.Unity.Auth.LoginHandlers.FailureReason.LoginCancelled)
				return;

			// Any other reason clears the session, deactivates every handler and replaces all
			// windows with the chooser, passing on the reason.
			loginInfo = null;

			uwvLogin.gameObject.SetActive(false);
			pwfLogin.gameObject.SetActive(false);
			dvfLogin.gameObject.SetActive(false);
			exbLogin.gameObject.SetActive(false);

			WindowManager.Instance.Do_CloseAll();

			WindowManager.Instance.Do_AddWindow<Window_Menu_Login_Choose>(false)
				.Do_SetWindow(reason, onLoggedIn);
		}

		private async Awaitable on_Logout()
		{
			await Awaitable.NextFrameAsync();
		}

		private void Update()
		{
			if (mainThreadDispatcherQueue.TryDequeue(out Action action))
			{
				action?.Invoke();
			}
		}

		/// <summary>
		/// Fixed to DeviceFlow; get_PreviousLoginHandler uses it to decide which stored types may
		/// be resumed.
		/// </summary>
		public static LoginType Get_PreferredLoginType()
		{
			return LoginType.DeviceFlow;
		}
	}
}
