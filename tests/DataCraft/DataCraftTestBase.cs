/*
 * Gives each DataCraft test a fresh Unity world with one MHDataCraftClient, whose private event
 * and analytics urls point at the backend's DataCraft paths. It also sets a current culture with a
 * comma as decimal separator, so any culture-dependent number formatting would show up in the
 * tests. Dispose restores the culture, silences DCLib logging and resets the world. Login issues
 * an access token for a seed user straight from the backend realm and hands it to DataCraft. Await
 * runs the host until an Awaitable ends and rethrows its exception, which Fails expects to be a
 * DataCraftException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Backend;
using Telrevia.DataCraft.Lib;
using Telrevia.DataCraft.Lib.Attributes;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.Unity;
using Tests.Support;
using UnityEngine;
using Xunit;

namespace Tests.DataCraft
{
	/// <summary>A fresh world per test with one DataCraft client pointed at the backend, under a culture that writes "3,5".</summary>
	public abstract class DataCraftTestBase : IDisposable
	{
		/// <summary>
		/// AppIdentifier of the seed user that Login uses by default.
		/// </summary>
		protected const string Lotte = "6f1c2a4e-1b7d-4c1e-9a3b-0a1e5c7d9b01";
		protected readonly string url;
		protected readonly MHDataCraftClient client;
		/// <summary>
		/// The culture at construction time, put back in Dispose because CurrentCulture stays set
		/// after the test ends.
		/// </summary>
		private readonly CultureInfo culture = CultureInfo.CurrentCulture;

		/// <summary>
		/// A null fixture gives a null url, and the client is then left without urls.
		/// </summary>
		protected DataCraftTestBase(BackendFixture backend) : this(backend?.Url) { }

		protected DataCraftTestBase(string url)
		{
			this.url = url;
			// Reset runs before the client is created, so no object from an earlier test's world
			// remains.
			UnityHost.Reset();
			// A clone of the invariant culture with a comma decimal separator and a dot group
			// separator. Under it, culture-dependent formatting would write 12.5 as "12,5".
			var commaCulture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
			commaCulture.NumberFormat.NumberDecimalSeparator = ",";
			commaCulture.NumberFormat.NumberGroupSeparator = ".";
			CultureInfo.CurrentCulture = commaCulture;
			// Clears the user scope an earlier Login may have set; Login sets it again.
			DCLib.Instance.DefaultUserScopeId = null;
			client = new GameObject("DataCraftClient").AddComponent<MHDataCraftClient>();
			if (url != null)
				PointAt(url + DataCraftServer.EventsPath, url + DataCraftServer.ApiPath);
		}

		public virtual void Dispose()
		{
			CultureInfo.CurrentCulture = culture;
			// Replaces the log handler with one that drops every message.
			DCLib.Instance.LogHandler = _ => { };
			UnityHost.Reset();
		}

		/// <summary>Sets the client's two base urls, as the scene does.</summary>
		protected void PointAt(string eventBaseUrl, string analyticsBaseUrl)
		{
			// Both are private instance fields, so the strings here must match the field names
			// exactly.
			typeof(MHDataCraftClient).GetField("eventBaseUrl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, eventBaseUrl);
			typeof(MHDataCraftClient).GetField("analyticsBaseUrl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, analyticsBaseUrl);
		}

		/// <summary>
		/// The store behind this backend url. Tests lock it while reading, since the backend also
		/// writes to it.
		/// </summary>
		protected DataCraftStore Store => DataCraftServer.StoreOf(url);

		/// <summary>An access token of the sign-in part for a seed user.</summary>
		protected string TokenOf(string username)
		{
			// Locks the realm while issuing tokens for the first user with that username, for the
			// stable-success client with the openid scope and a fresh GUID. Only the access token
			// is returned.
			var realm = SignInServer.RealmOf(url);
			lock (realm)
				return (string)realm.IssueTokens(url + "/realms/telrevia", realm.Users.First(u => u.Username == username), "stable-success", "openid", Guid.NewGuid().ToString())["access_token"];
		}

		protected UserNode Login(string username = "lotte", string userId = Lotte) =>
			Await(Telrevia.DataCraft.Unity.DataCraft.LoginWithAccessTokenAsync<UserNode>(TokenOf(username), userId));

		/// <summary>
		/// An async local function awaits the call and records its result or its exception.
		/// RunUntil then drives the host until done is set, failing with "no answer" if the limit
		/// passes first.
		/// </summary>
		protected static T Await<T>(Awaitable<T> awaitable)
		{
			bool done = false;
			T result = default;
			Exception error = null;
			async void wait()
			{
				// Catching here keeps the exception from escaping an async void method, where the
				// test could not observe it.
				try { result = await awaitable; }
				catch (Exception e) { error = e; }
				done = true;
			}
			wait();
			Assert.True(UnityHost.RunUntil(() => done, 20000), "no answer");
			if (error != null)
				ExceptionDispatchInfo.Throw(error);
			return result;
		}

		protected static void Await(Awaitable awaitable)
		{
			// Wraps the untyped Awaitable in an Awaitable<bool> so the generic Await can drive it.
			async Awaitable<bool> wrap() { await awaitable; return true; }
			Await(wrap());
		}

		/// <summary>The DataCraftException the call ends with.</summary>
		protected static DataCraftException Fails(Awaitable awaitable) => Assert.Throws<DataCraftException>(() => Await(awaitable));

		protected static DataCraftException Fails<T>(Awaitable<T> awaitable) => Assert.Throws<DataCraftException>(() => Await(awaitable));
	}

	#region node models as the game declares them
	/// <summary>
	/// The property names of these models serve as field keys, for example TextColor in the field
	/// list of NodeTests' save test.
	/// </summary>
	public class UserNode : NodeModel
	{
		public string DisplayName { get; set; }
		public DataCraftFile Save { get; set; }
		public DataCraftList<NodeReference<LesNode>> StartedLessons { get; set; }
	}

	[DataCraftScope(DataCraftScopes.Client)]
	public class GroupNode : NodeModel
	{
		public string Name { get; set; }
		public bool Started { get; set; }
		public NodeReference<LesRoute> LesRoute { get; set; }
	}

	public class LesRoute : NodeModel
	{
		public string Name { get; set; }
	}

	public class PeriodeNode : NodeModel
	{
		public string Name { get; set; }
		public NodeReference<LesNode>[] Lessons { get; set; }
	}

	[DataCraftScope(DataCraftScopes.All)]
	public class LesNode : NodeModel
	{
		public int Index { get; set; }
		public string Title { get; set; }
		public string[] Tags { get; set; }
		public NodeReference<LesNode>[] Requirements { get; set; }
		public DataCraftLazyLoad<string> Description { get; set; }
	}

	public class NewsNode : NodeModel
	{
		public bool IsPublished { get; set; }
		public DateTime Date { get; set; }
		public int StatusColor { get; set; }
	}

	[DataCraftScope(DataCraftScopes.Teacher | DataCraftScopes.Student)]
	public class PortfolioItemNode : NodeModel
	{
		public List<DataCraftFile> BewijsBestanden { get; set; } = new List<DataCraftFile>();
	}

	public enum Mood { Calm, Spooked }

	/// <summary>A user node with a field of every kind.</summary>
	[DataCraftScope(DataCraftScopes.Private)]
	public class NoteNode : NodeModel
	{
		public string Text { get; set; }
		public string TextColor { get; set; }
		public float Weight { get; set; }
		public int Count { get; set; }
		public bool Done { get; set; }
		public DateTime Date { get; set; }
		public Mood Mood { get; set; }
		public Vector3 Position { get; set; }
		public NodeReference<LesNode> Les { get; set; }
		public DataCraftList<NodeReference<LesNode>> Lessons { get; set; }
		public DataCraftFile Attachment { get; set; }
	}
	#endregion
}
