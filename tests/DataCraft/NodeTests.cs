/*
 * Runs DataCraft node calls against the backend's seeded store. It covers login and the user node
 * it returns, the scopes of new nodes, and reads of single nodes and lists. It also covers the
 * query builder, pagination, saves with and without a field list, immediate create and update,
 * delete, and loading references and lazy fields. The read tests rely on the seed's contents, such
 * as three lessons and one news node. Notes get a GUID-based AppIdentifier so that tests never
 * share a stored note.
 */
using System;
using System.Linq;
using Telrevia.DataCraft.Lib;
using Telrevia.DataCraft.Lib.Interfaces;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.Unity;
using Tests.Support;
using UnityEngine;
using Xunit;
using DC = Telrevia.DataCraft.Unity.DataCraft;

namespace Tests.DataCraft
{
	public class NodeTests : DataCraftTestBase, IClassFixture<BackendFixture>
	{
		public NodeTests(BackendFixture backend) : base(backend) { }

		private NoteNode NewNote(string text)
		{
			// A fresh GUID in the identifier keeps each note separate in the store.
			var note = DC.CreateUserNode<NoteNode>(appIdentifier: "note-" + Guid.NewGuid());
			note.Text = text;
			return note;
		}

		[Fact]
		public void Login_SeedsTheUser_AndAnUnknownUserComesBackBlank()
		{
			var user = Login();
			// Login returns the user node with the given id and makes that id the default user
			// scope.
			Assert.Equal(Lotte, user.AppIdentifier);
			Assert.Equal(Lotte, DCLib.Instance.DefaultUserScopeId);
			// The store receives the user node a little later, hence RunUntil under the store's
			// lock.
			Assert.True(UnityHost.RunUntil(() => { lock (Store) return Store.Find("User", Lotte) != null; }));

			// An id the store does not know comes back as a blank node: Id 0, no name, no file,
			// and an empty list rather than null.
			var stranger = Login("lotte", "someone-else");
			Assert.Equal(("someone-else", 0, null), (stranger.AppIdentifier, stranger.Id, stranger.DisplayName));
			Assert.Equal((false, 0), (stranger.Save.HasFile, stranger.StartedLessons.Count));
		}

		[Fact]
		public void NewNodes_TakeTheirScope_AndOnlyUserNodesMayBeSavedByAPlayer()
		{
			Login();
			var user = DC.CreateUserNode<NoteNode>(appIdentifier: "mine");
			var leaf = DC.CreateLeafNode<NoteNode>("school-1");
			var global = DC.CreateGlobalNode<NoteNode>("everyone");
			// A user node takes the logged-in user as its scope id, a leaf node takes the given
			// id, and a global node has none.
			Assert.Equal((DataCraftScopes.User, Lotte, "mine"), (user.Scope, user.ScopeId, user.AppIdentifier));
			Assert.Equal((DataCraftScopes.Leaf, "school-1"), (leaf.Scope, leaf.ScopeId));
			Assert.Equal((DataCraftScopes.Global, null), (global.Scope, global.ScopeId));

			Await(DC.ImmediateSaveNewNodeAsync(user));
			// A player's token may save a user node but not a global one, which is refused as
			// Unauthorized.
			Assert.Equal("Unauthorized", Fails(DC.ImmediateSaveNewNodeAsync(global)).Message);
		}

		[Fact]
		public void GetNode_And_GetNodes_ReadTheSeededNodes()
		{
			Login();
			var les = Await(DC.GetNodeAsync<LesNode>("les-voeding"));
			Assert.Equal((2, "Voer en water"), (les.Index, les.Title));
			Assert.Equal(new[] { "voeding" }, les.Tags);
			Assert.Equal("les-verzorging", Assert.Single(les.Requirements).AppIdentifier);

			var news = Assert.Single(Await(DC.GetNodesAsync<NewsNode>()));
			Assert.True(news.IsPublished);
			// The date is compared after ToUniversalTime, so the check does not depend on the
			// machine's time zone.
			Assert.Equal((new DateTime(2026, 9, 1, 8, 0, 0, DateTimeKind.Utc), 3), (news.Date.ToUniversalTime(), news.StatusColor));
			Assert.Equal("NotFound", Fails(DC.GetNodeAsync<LesNode>("no-such-les")).Message);
		}

		[Fact]
		public void Query_WithTheBuilder_FiltersFollowsRelationsPagesSortsAndPicksFields()
		{
			Login();
			// UseDefaults with a Players filter on the user's id finds that user's single group;
			// an unknown id finds none.
			var group = Assert.Single(Await(DC.GetNodesAsync<GroupNode>(b => { b.UseDefaults<GroupNode>(); b.AddFilter("Players", Lotte); })));
			Assert.Equal(("Klas 1A", true, "route-paardenhouderij"), (group.Name, group.Started, group.LesRoute.AppIdentifier));
			Assert.Empty(Await(DC.GetNodesAsync<GroupNode>(b => b.AddFilter("Players", "someone-else"))));

			// In descending order with one node per page, page two holds periode-1. So the route
			// has at least two periodes, and periode-1 sorts second.
			var periodes = Await(DC.GetNodesAsync<PeriodeNode>(b => b.RequireRelation("LesRoute", "route-paardenhouderij").SortDescending().SetLimit(1).SetPage(2)));
			Assert.Equal("periode-1", Assert.Single(periodes).AppIdentifier);
			Assert.Empty(Await(DC.GetNodesAsync<PeriodeNode>(b => b.RequireRelation("LesRoute", "other-route"))));

			// SetFieldsToReturn with no names returns only identifiers, so Name stays null.
			var idsOnly = Assert.Single(Await(DC.GetNodesAsync<LesRoute>(b => b.SetFieldsToReturn())));
			Assert.Equal(("route-paardenhouderij", null), (idsOnly.AppIdentifier, idsOnly.Name));
		}

		[Fact]
		public void Paginate_ReturnsTheAskedPageWithItsCounts()
		{
			Login();
			// Page 2 with two nodes per page, out of three lessons, gives two pages and one node
			// on the last.
			var second = Await(DC.PaginateNodesAsync<LesNode>(2, 2, true));
			Assert.Equal((2, 2, 3), (second.Page, second.TotalPages, second.TotalNodes));
			Assert.Equal("les-stalbeheer", Assert.Single(second.Nodes).AppIdentifier);

			// The builder form gives the same paging; page 1 holds the first two lessons in order.
			var first = Await(DC.PaginateNodesAsync<LesNode>(b => b.SetLimit(2).SetPage(1)));
			Assert.Equal(new[] { "les-verzorging", "les-voeding" }, first.Nodes.Select(n => n.AppIdentifier));
		}

		[Fact]
		public void SaveNode_StoresEveryKindOfField_AndFieldsToSaveMatchWholeKeys()
		{
			Login();
			var note = NewNote("old");
			note.TextColor = "blue";
			note.Weight = 3.5f;
			note.Count = 7;
			note.Done = true;
			note.Date = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc);
			note.Mood = Mood.Spooked;
			note.Position = new Vector3(1.5f, 2f, 3f);
			note.Les = NodeReference<LesNode>.Create("les-voeding");
			note.Lessons = new DataCraftList<NodeReference<LesNode>> { NodeReference<LesNode>.Create("les-verzorging"), NodeReference<LesNode>.Create("les-voeding") };
			Await(DC.SaveNodeAsync(note));

			var stored = Await(DC.GetNodeAsync<NoteNode>(note.AppIdentifier));
			// The saved note comes back with every field kind intact.
			Assert.Equal(("old", 3.5f, 7, true, note.Date, Mood.Spooked, new Vector3(1.5f, 2f, 3f)),
				(stored.Text, stored.Weight, stored.Count, stored.Done, stored.Date.ToUniversalTime(), stored.Mood, stored.Position));
			Assert.Equal("les-voeding", stored.Les.AppIdentifier);
			Assert.Equal(new[] { "les-verzorging", "les-voeding" }, stored.Lessons.Select(r => r.AppIdentifier));

			note.Text = "new";
			note.TextColor = "red";
			// Only TextColor is saved. Text is a prefix of TextColor, so a prefix match would also
			// save Text, and it staying "old" shows keys are matched whole.
			Await(DC.SaveNodeAsync(note, new[] { "TextColor" }));
			stored = Await(DC.GetNodeAsync<NoteNode>(note.AppIdentifier));
			Assert.Equal(("old", "red"), (stored.Text, stored.TextColor));
		}

		[Fact]
		public void SaveNodes_StoresEachNode()
		{
			Login();
			var a = NewNote("a");
			var b = NewNote("b");
			Await(DC.SaveNodesAsync(new INode[] { a, b }));
			// Both notes come back with their own text.
			Assert.Equal(("a", "b"), (Await(DC.GetNodeAsync<NoteNode>(a.AppIdentifier)).Text, Await(DC.GetNodeAsync<NoteNode>(b.AppIdentifier)).Text));
		}

		[Fact]
		public void ImmediateCreate_TakesTheIdBack_AndImmediateUpdatePatchesThatNode()
		{
			Login();
			var note = DC.CreateUserNode<NoteNode>();
			note.Text = "first";
			Await(DC.ImmediateSaveNewNodeAsync(note));
			// An immediate create writes the new server id back into the node.
			Assert.True(note.Id > 0);

			note.Text = "second";
			// The update is stored against that id and replaces the text.
			Await(DC.ImmediateSaveExistingNodeAsync(note));
			Assert.Equal("second", Await(DC.GetNodeAsync<NoteNode>(note.AppIdentifier)).Text);
		}

		[Fact]
		public void DeleteNode_RemovesIt()
		{
			Login();
			var note = NewNote("gone soon");
			Await(DC.ImmediateSaveNewNodeAsync(note));
			Await(DC.DeleteNodeAsync(note));
			// Once deleted, the note's identifier gives NotFound.
			Assert.Equal("NotFound", Fails(DC.GetNodeAsync<NoteNode>(note.AppIdentifier)).Message);
		}

		[Fact]
		public void References_LoadRemotely_AndFromAPreloadedList()
		{
			Login();
			var requirement = Await(DC.GetNodeAsync<LesNode>("les-voeding")).Requirements[0];
			// TryLoadNodeAsync returns true and fills Node for a known id, and returns false
			// rather than throwing for an unknown one.
			Assert.True(Await(requirement.TryLoadNodeAsync()));
			Assert.Equal("Een paard verzorgen", requirement.Node.Title);
			Assert.False(Await(NodeReference<LesNode>.Create("no-such-les").TryLoadNodeAsync()));

			var periode = Await(DC.GetNodeAsync<PeriodeNode>("periode-1"));
			// Fills each reference's Node from a list of all lessons read once.
			periode.Lessons.LoadFromPreloadedList(Await(DC.GetNodesAsync<LesNode>()));
			Assert.Equal(new[] { "Een paard verzorgen", "Voer en water" }, periode.Lessons.Select(r => r.Node.Title));
		}

		[Fact]
		public void LazyField_IsLeftOut_UntilItIsLoaded()
		{
			Login();
			var les = Await(DC.GetNodeAsync<LesNode>("les-verzorging"));
			// A lazy field is left empty by the node read.
			Assert.Null(les.Description.Value);
			string loaded = null;
			// LoadValue reports through callbacks; the error callback is ignored, and RunUntil
			// waits for the value.
			les.Description.LoadValue(value => loaded = value, reason => { });
			Assert.True(UnityHost.RunUntil(() => loaded != null));
			Assert.StartsWith("Je leert", les.Description.Value);
		}
	}
}
