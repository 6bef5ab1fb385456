using System;
using SELTAVEL;
using Tests.Support;
using UnityEngine;
using Xunit;
using static Tests.Player.PlayedGame;

namespace Tests.Player
{
	/// <summary>The console's hand on the world: a tap through the main camera reaches the building under it.</summary>
	public class TouchTests : PlayedGameTests
	{
		public TouchTests(BackendFixture backend) : base(backend) { }

		[Fact]
		public void TouchOnTheBoard_OpensTheBoardWindow()
		{
			Start(backend.Url);

			// A tap on the board opens its radial menu. The menu's openWindowButton then opens the
			// board's window.
			Type("touch board");                                   // the building's radial menu
			UnityHost.RunFrames(60);
			Type("press openWindowButton");
			UnityHost.RunFrames(30);

			Assert.NotNull(Shown<Window_Board>());
		}
	}
}
