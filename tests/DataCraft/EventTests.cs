/*
 * Checks the event side of MHDataCraftClient against the backend. It covers committing events to
 * the client's queue, pushing them to the store, and what the queue holds after a refused chunk or
 * an unreachable server. It also checks that debug logging shows requests only while enabled, and
 * that an API key and an access token exclude each other in the client's default headers. Every
 * test but the API-key one logs in first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrevia.DataCraft.Lib;
using Telrevia.DataCraft.Unity;
using Tests.Support;
using UnityEngine;
using Xunit;
using DC = Telrevia.DataCraft.Unity.DataCraft;

namespace Tests.DataCraft
{
	public class EventTests : DataCraftTestBase, IClassFixture<BackendFixture>
	{
		public EventTests(BackendFixture backend) : base(backend) { }

		[Fact]
		public void Events_AreCommittedPushedAndStored_AndClearedOnes_AreNot()
		{
			Login();
			// Clear empties the queue, so this event never reaches the store.
			DC.Commit(new DataCraftEvent("logged_out", "cleared before the push"));
			client.Clear();
			var dcEvent = new DataCraftEvent("game_endofday", "Einde van dag 3");
			// Values are stored as strings in invariant form. 12.5f arrives as "12.5" despite the
			// base class's comma culture, and the relation's value is the user id.
			dcEvent.SetValue("level", 2);
			dcEvent.SetValue("money", 12.5f);
			dcEvent.SetRelation("user", "User", Lotte);
			client.Commit(dcEvent);
			Assert.Single(client.EventsToSend);

			Await(DC.PushAsync());
			Assert.Empty(client.EventsToSend);
			// The store is locked because the backend writes to it from its own thread.
			lock (Store)
			{
				Assert.DoesNotContain(Store.Events, e => (string)e["type"] == "logged_out");
				var stored = Store.Events.Last(e => (string)e["type"] == "game_endofday");
				Assert.Equal(new[] { "2", "12.5", Lotte }, stored["values"].AsArray().Select(v => (string)v["value"]));
			}
		}

		[Fact]
		public void Push_DropsAChunkTheServerRefuses_AndQueuesAFailedOneAgain()
		{
			Login();
			// An event without a type is refused by the server.
			client.Commit(new DataCraftEvent(null, "an event without a type"));
			bool ok = false;
			var errors = new List<MHDataCraftClient.ErrorReason>();
			client.Push(() => ok = true, errors.Add);
			// After the error, three more frames run before the check. Success was never called,
			// and the refused event was dropped rather than queued again.
			Assert.True(UnityHost.RunUntil(() => errors.Count == 1));
			UnityHost.RunFrames(3);
			Assert.Equal((false, 0), (ok, client.EventsToSend.Count));

			// Points the client at an address where, as the assertions show, no backend answers.
			PointAt("http://127.0.0.1:1", "http://127.0.0.1:1");
			client.Commit(new DataCraftEvent("session_end", "the server is away"));
			// The unreachable server is reported as OtherError, and the event stays queued to be
			// sent later.
			Assert.Equal("OtherError", Fails(DC.PushAsync()).Message);
			Assert.Equal("session_end", Assert.Single(client.EventsToSend).Type);
		}

		[Fact]
		public void DebugLogging_ShowsTheRequestsOnlyWhenOn()
		{
			Login();
			var logs = new List<string>();
			Application.LogCallback log = (message, stack, type) => logs.Add(message);
			Application.logMessageReceived += log;
			try
			{
				DC.EnableDebugLogging();
				Await(DC.GetNodesAsync<NewsNode>());
				Assert.Contains(logs, l => l.StartsWith("[DataCraft] API: Sending POST"));
				logs.Clear();
				DC.DisableDebugLogging();
				Await(DC.GetNodesAsync<NewsNode>());
				Assert.DoesNotContain(logs, l => l.StartsWith("[DataCraft] API:"));
			}
			finally
			{
				// Unsubscribing in finally keeps this handler from collecting log messages after
				// the test.
				Application.logMessageReceived -= log;
			}
		}

		[Fact]
		public void ApiKey_And_AccessToken_ExcludeEachOther()
		{
			DC.SetApiKey("stable-success-dev-key");
			// With only the API key set, reads work; the seed holds one news node.
			Assert.Single(Await(DC.GetNodesAsync<NewsNode>()));
			// Logging in with an access token while the key is set throws.
			Assert.Throws<Exception>(() => client.LoginWithAccessToken<UserNode>(TokenOf("lotte"), Lotte, user => { }, reason => { }));

			// Clearing the default headers removes the key, so the reverse order can be tried.
			client.DefaultHeaders.Clear();
			client.UpdateAccessToken(TokenOf("lotte"));
			Assert.Throws<Exception>(() => DC.SetApiKey("stable-success-dev-key"));

			client.DefaultHeaders.Clear();
			DC.SetApiKey("a-wrong-key");
			// A wrong key is refused as Unauthorized.
			Assert.Equal("Unauthorized", Fails(DC.GetNodesAsync<NewsNode>()).Message);
		}
	}
}
