/*
 * Drives the observer scene. It registers itself as the static ObserverInstance, shows a black
 * fade screen and starts a WebGL login. On login it signs in to DataCraft with the access token,
 * and token refreshes are passed on to the client. OnSelectedNode receives a JSON pair of node
 * type and identifier, then fetches that user node and loads localization. Last, it fetches the
 * user's save file and loads it with LoadType.Static. The fetched user is what Get_SaveFileName
 * later returns to the info window.
 */
using System;
using MiriNor;
using Telrevia.DataCraft.Models;
using Telrevia.DataCraft.NodeModels;
using Telrevia.DataCraft.Responses;
using Telrevia.DataCraft.Unity;
using Telrevia.Unity.Auth;
using Telrevia.Unity.Auth.LoginHandlers;
using Telrevia.Unity.Auth.LoginHandlers.WebGL;
using Telrevia.Unity.Auth.Models;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Scripting;
using UserNode = Telrevia.DataCraft.NodeModels.UserNode;

namespace SELTAVEL
{
	public class ObserverManager : GameManagerBase
	{
		[SerializeField]
		private ClientInfo clientInfo;

		[SerializeField]
		private WebGLLoginHandler loginHandler;

		[SerializeField]
		private EditorSaveFile testSaveFile = null;

		private UserNode loggedInUser;

		private UserNode observingUser;

		private LoginInfo loginInfo;

		/// <summary>
		/// Assigned in Awake, so if two instances exist, the one that wakes last is the one
		/// exposed.
		/// </summary>
		public static ObserverManager ObserverInstance { get; private set; }
		private ActionTokenGroup disableColliders = null;

		protected override void Awake()
		{
			base.Awake();
			ObserverInstance = this;
		}

		private async void Start()
		{
			this.fadeScreen.Do_ShowBlack();

			// The callbacks are wired before StartLogin so they are in place when the handler
			// reports a result.
			this.loginHandler.OnLogin = this.on_LoggedIn;
			this.loginHandler.OnAccessTokenRefreshed = this.on_TokenRefreshed;
			this.loginHandler.OnFailure = this.on_Failure;

			this.debug( "Starting login.." );
			this.loginHandler.StartLogin( this.clientInfo );
		}

		public string Get_SaveFileName()
		{
			return this.observingUser.DisplayName;
		}

		private void debug( string message )
		{
		}


		/// <summary>
		/// UnityEngine.Scripting.Preserve keeps these methods from being removed by Unity's managed
		/// code stripping.
		/// </summary>
		[Preserve]
		protected async Awaitable on_Failure( FailureReason reason )
		{
			this.debug( "Login failure: " + reason );
			Debug.LogError( reason );
			await Awaitable.NextFrameAsync();
		}

		[Preserve]
		protected async Awaitable on_TokenRefreshed( string arg )
		{
			this.debug( "Token refreshed" );
			MHDataCraftClient.Instance.UpdateAccessToken( arg );
			// loginInfo stays null until on_LoggedIn runs; a refresh before that point updates
			// only the client's token.
			if ( this.loginInfo != null )
			{
				this.loginInfo.AccessToken = arg;
			}

			await Awaitable.NextFrameAsync();
		}

		[Preserve]
		protected async Awaitable on_LoggedIn( LoginInfo info )
		{
			debug( "Has logged in" );
			this.loginInfo = info;

			this.debug( "Retrieving own user node.." );
			// Signs in with the access token and the subject claim from the login's user info, and
			// stores the resulting user node as the logged-in user.
			this.loggedInUser = await DataCraft.LoginWithAccessTokenAsync<UserNode>( info.AccessToken, info.UserInfo.Sub );
		}

		[Preserve]
		protected async void OnSelectedNode( string jsonArguments )
		{
			this.debug( "Retrieved observing user id" );

			// Expects a JSON array of at least two strings, type first and identifier second; a
			// shorter array throws IndexOutOfRangeException. The type check ignores case, so
			// "user" is accepted as well as "User".
			string[] answer = JsonConvert.DeserializeObject<string[]>( jsonArguments );
			string nodeId = answer[0];
			string identifier = answer[1];
			if ( string.Equals( nodeId, "User", StringComparison.OrdinalIgnoreCase ) == false )
			{
				Debug.LogError( $"Retrieved node type '{nodeId}' with identifier '{identifier}'" );
				return;
			}

			this.debug( "Retrieving observing user node" );
			this.observingUser = await DataCraft.GetNodeAsync<UserNode>( identifier );
			// When no node is returned, the method stops before loading localization or a save
			// file, and observingUser stays null.
			if ( this.observingUser == null )
			{
				string message = "Retrieved usernode is null";
				Debug.LogError( message );
				this.debug( message );
				return;
			}

			// Localization is awaited before the save file is fetched and loaded.
			await LocalizationManager.Do_LoadLocalization();

			SaveFile saveFile = await SessionManager.Get_UserSaveFile( this.observingUser );
			do_LoadSaveFile( saveFile, LoadType.Static );
		}
	}
}
