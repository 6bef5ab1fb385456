using System;
using System.Linq;
using MiriNor;
using SELTAVEL;
using Tests.Support;
using UnityEngine;
using Xunit;
using static Tests.Player.PlayedGame;

namespace Tests.Player
{
	/// <summary>Customer and staff jobs of a played day, driven through the console as a player does them.</summary>
	public class StaffAndCustomerTests : IClassFixture<BackendFixture>, IDisposable
	{
		private readonly BackendFixture backend;

		public StaffAndCustomerTests(BackendFixture backend)
		{
			this.backend = backend;
			UnityHost.Reset();
		}

		public void Dispose() => UnityHost.Reset();

		static CharacterModel customerModel() => UnityEngine.Object.FindObjectsByType<CharacterModel>(FindObjectsSortMode.None).FirstOrDefault(m => m.Get_PrefabKey().StartsWith("male_") || m.Get_PrefabKey().StartsWith("female_"));

		[Fact]
		public void WalkInPensionCustomer_Accepted_HorseTakesABox()
		{
			Start(backend.Url);
			UnityHost.FrameDeltaTime = 0.1f;
			Singleton<CustomerManager>.Instance.Do_AddPendingPensionCustomer(1);         // what the start of a day does when pension customers are accepted

			Assert.True(UnityHost.RunUntil(() => customerModel() != null, 6000));      // the customer comes in by the entrance
			Assert.True(UnityHost.RunUntil(() => { Type("touch " + customerModel().Get_PrefabKey()); UnityHost.RunFrames(20); return shown("response_0"); }, 3000));
			Type("press response_0");                                                   // yes
			UnityHost.RunFrames(60);
			Type("press continueButton");                                              // the horse is placed with the horse placer
			UnityHost.RunFrames(120);
			Transform box = UnityEngine.Object.FindAnyObjectByType<HorseArea_Stable>().transform;
			Assert.True(UnityHost.RunUntil(() => { drag(box.position); return cell(CameraControls.Instance.transform.position) == cell(box.position); }, 100));   // the box under the middle of the screen
			Type("press placeButton");
			UnityHost.RunFrames(30);

			Assert.Equal(1, Singleton<CustomerManager>.Instance.Get_CustomerCount(CustomerType.Pension));
			Assert.Equal(1, Singleton<HorseManager>.Instance.Get_HorseCount(HorseType.Pension));
			Assert.NotNull(box.GetComponent<HorseArea_Stable>().Get_Horse());
		}

		static Vector2Int cell(Vector3 position) => Singleton<GridManager>.Instance.Get_WorldPositionToGridPosition(position);

		/// <summary>Drags the camera so that this point comes under the middle of the screen.</summary>
		static void drag(Vector3 position)
		{
			Vector2Int from = cell(position), to = cell(CameraControls.Instance.transform.position);
			Type($"drag {from.x} {from.y} {to.x} {to.y}");
			UnityHost.RunFrames(30);
		}

		static bool shown(string button) => global::Player.ConsoleInput.Get_Button(button) != null;
	}
}
