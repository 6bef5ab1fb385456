/*
 * Tests for the DataCraft library's node rules. Scope attributes set which scopes a default query
 * asks for. Node type names lose a trailing "Node". ExtractNodeValues turns a node's members into
 * culture-free key/mode values down to a given reference depth. ToNode reads a raw Node's text
 * fields back into typed members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrevia.DataCraft.Api.Models;
using Telrevia.DataCraft.Events.Shared.Models;
using Telrevia.DataCraft.Lib;
using Telrevia.DataCraft.Lib.Builders;
using Telrevia.DataCraft.Lib.Models;
using UnityEngine;
using Xunit;

namespace Tests.DataCraft
{
	/// <summary>The SDK's rules, with the hooks the client's Awake installs and a culture that writes "3,5".</summary>
	public class RuleTests : DataCraftTestBase
	{
		/// <summary>
		/// The cast to string picks the base constructor overload that takes a string, passing
		/// null.
		/// </summary>
		public RuleTests() : base((string)null) { }

		[Fact]
		public void ScopeAttributes_NameTheScopesToQuery_AlsoWhenCombined()
		{
			// Builds query options from a type's attributes alone, so each tuple below shows what
			// that type's scope attributes produce.
			DataCraftQueryOptions optionsOf<T>() => new DataCraftQueryBuilder().UseDefaults<T>().Build();
			var portfolio = optionsOf<PortfolioItemNode>();
			Assert.Equal((false, false, true, false), (portfolio.IncludeGlobalNodes, portfolio.IncludeLeafNodes, portfolio.IncludeUserNodes, portfolio.IncludeUnitNodes));
			var group = optionsOf<GroupNode>();
			Assert.Equal((false, false, false, true), (group.IncludeGlobalNodes, group.IncludeLeafNodes, group.IncludeUserNodes, group.IncludeUnitNodes));
			var les = optionsOf<LesNode>();
			// LesNode asks for all four scopes, so combined attributes add up rather than the last
			// one winning.
			Assert.Equal((true, true, true, true), (les.IncludeGlobalNodes, les.IncludeLeafNodes, les.IncludeUserNodes, les.IncludeUnitNodes));
			// The field list keeps the declared order, and the test compares it as a sequence.
			Assert.Equal(new[] { "Index", "Title", "Tags", "Requirements" }, les.Fields);
		}

		[Fact]
		public void TypeNames_DropATrailingNode()
		{
			// LesRoute keeps its full name because it has no "Node" suffix, and the base Node type
			// stays "Node" rather than becoming empty.
			Assert.Equal(new[] { "User", "PortfolioItem", "LesRoute", "Node" },
				new[] { typeof(UserNode), typeof(PortfolioItemNode), typeof(LesRoute), typeof(Telrevia.DataCraft.Api.Models.Node) }.Select(DCLib.Instance.GetNameFromNodeType));
		}

		[Fact]
		public void ExtractedValues_AreInvariant_ListsAreReplacedWhole_AndReferencesCarryTheirNodeToTheGivenDepth()
		{
			var les = new LesNode { AppIdentifier = "les-1", Title = "Voer", Index = 4 };
			var note = new NoteNode
			{
				Text = "hoi", Weight = 3.5f, Date = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc), Mood = Mood.Spooked,
				Les = NodeReference<LesNode>.Create(les), Lessons = new DataCraftList<NodeReference<LesNode>> { NodeReference<LesNode>.Create("les-2") },
				Attachment = new DataCraftFile { Value = "f.png" },
			};
			// Depth 1 lets a reference carry its node's values one level down. Keying on Key and
			// Mode together keeps a list's DeleteAll and Append entries apart.
			var values = DCLib.Instance.ExtractNodeValues(note, 1).ToDictionary(v => v.Key + ":" + v.Mode);
			// 3.5 is written with a dot even though this test class's culture writes "3,5", so
			// number values do not follow the current culture.
			Assert.Equal(("Number", "3.5"), (values["Weight:Set"].Type, values["Weight:Set"].Value));
			// The date is written in the round-trip ISO form with seven fraction digits and a Z
			// for UTC.
			Assert.Equal("2026-03-04T05:06:07.0000000Z", values["Date:Set"].Value);
			Assert.Equal(("String", "Spooked"), (values["Mood:Set"].Type, values["Mood:Set"].Value));
			Assert.Equal(("File", "f.png"), (values["Attachment:Set"].Type, values["Attachment:Set"].Value));
			// A list is written as DeleteAll followed by one Append per item, which replaces the
			// stored list whole. The relation name "Les" comes from LesNode with its suffix
			// dropped.
			Assert.Equal(("NodeRelation", "Les", "les-2"), (values["Lessons:Append"].Type, values["Lessons:Append"].Relation, values["Lessons:Append"].Value));
			Assert.Contains("Lessons:DeleteAll", values.Keys);
			Assert.Equal(("Les", "les-1"), (values["Les:Set"].Relation, values["Les:Set"].Value));
			// At depth 1 the Les reference carries the referenced node's own values, such as its
			// Title.
			Assert.Contains(values["Les:Set"].RelationValues, v => v.Key == "Title" && v.Value == "Voer");
			// Without a depth argument the same reference carries no relation values at all.
			Assert.Null(DCLib.Instance.ExtractNodeValues(note).Single(v => v.Key == "Les").RelationValues);
		}

		[Fact]
		public void ToNode_ParsesReferencesEnumsVectorsFilesAndLists()
		{
			// Builds one raw field. A relation names the type of a reference, and extra holds JSON
			// for a file's metadata.
			NodeField field(string key, string value, string relation = null, string extra = null) => new NodeField { Key = key, Value = value, Relation = relation, ExtraProperties = extra };
			var note = DCLib.Instance.ToNode<NoteNode>(new Node
			{
				Id = 12, AppIdentifier = "n-12", Scope = "user", ScopeId = "u-1",
				Fields = new List<NodeField>
				{
					field("Weight", "3.5"), field("Count", "7"), field("Done", "true"), field("Mood", "Spooked"), field("Position", "(1.50, 2.00, 3.00)"),
					field("Les", "les-1", "Les"), field("Attachment", "f.png", null, "{\"fileName\":\"Foto.png\",\"contentType\":\"image/png\"}"),
				},
			});
			Assert.Equal((12, "n-12", DataCraftScopes.User, "u-1"), (note.Id, note.AppIdentifier, note.Scope, note.ScopeId));
			// The text forms parse into float, int, bool, enum and Vector3, with the vector read
			// from the "(x, y, z)" form.
			Assert.Equal((3.5f, 7, true, Mood.Spooked, new Vector3(1.5f, 2f, 3f)), (note.Weight, note.Count, note.Done, note.Mood, note.Position));
			// A parsed reference holds only the identifier and type name. Its Node stays null
			// until it is loaded.
			Assert.Equal(("les-1", "Les", null), (note.Les.AppIdentifier, note.Les.Type, note.Les.Node));
			// The file reads FileName from the extra JSON and points back to the node that owns
			// it.
			Assert.Equal((true, "Foto.png", note), (note.Attachment.HasFile, note.Attachment.ExtraProperties.FileName, (NoteNode)note.Attachment.Node));
			// A list with no field becomes an empty list rather than null, while a missing string
			// stays null.
			Assert.Empty(note.Lessons);
			Assert.Null(note.Text);

			var user = DCLib.Instance.ToNode<UserNode>(new Node { AppIdentifier = "u-1" });
			// A file member with no field still gets a key taken from its member name and reports
			// no file.
			Assert.Equal((false, "Save"), (user.Save.HasFile, user.Save.Key));
		}
	}
}
