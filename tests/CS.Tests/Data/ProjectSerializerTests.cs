/*
 * Exercises saving and opening whole projects through DBProjectSerializer on the shared database
 * fixture. NewProject builds a project with a stored mark and two transits, one of them filled by
 * AutoFill. Layout flattens a project's transits, blocks, modules and cables into one string, so
 * two projects can be compared as text. The facts round-trip that layout, list with filter and
 * sort contexts, save under a new id after UnPersist, import from XML, delete, and merge stale
 * copies, where the project and each transit carry their own conflict state.
 */
using System.Collections.Generic;
using System.IO;
using System.Data.Common;
using System.Linq;
using CS.BusinessLayer;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using CS.DataLayer;
using System.Xml.Serialization;
using Xunit;

namespace CS.Tests.Data
{
	[Collection("Data")]
	public class ProjectSerializerTests
	{
		readonly DbFixture db;

		public ProjectSerializerTests(DbFixture db)
		{
			this.db = db;
		}

		/// <summary>
		/// Every serializer gets the fixture's templates under the "templates" key, on top of any
		/// context passed in; listed projects are expected to reuse that same object.
		/// </summary>
		DBProjectSerializer serializer(Dictionary<string, object> ctx = null)
		{
			ctx = ctx ?? new Dictionary<string, object>();
			ctx["templates"] = db.Templates;
			return new DBProjectSerializer(db.Engine, ctx);
		}

		/// <summary>
		/// A project as the windows build it: a filled transit with an indexed and an unindexed cable
		/// (with a mark), and a transit with rounded corners.
		/// </summary>
		internal static Project NewProject(DbFixture db, string name)
		{
			var project = new Project { Templates = db.Templates };
			new DBProjectSerializer(db.Engine).InitTranslations(project);
			project.Name = name;
			var mark = new MarkCable { Name = DbFixture.Unique("mark"), Veins = "4x2.5", ExternalDiameter = 14 };
			// The mark is stored before a cable refers to it, so the saved project references a
			// persisted mark row; the mark-deletion fact relies on this reference.
			Assert.True(new DBMarkCableSerializer(db.Engine).Update(mark));

			var materials = new DBMaterialSerializer(db.Engine).GetMaterials();
			var frames = db.Templates.FrameTemplates;
			var filled = new Transit(project, frames[0], 1, 2, 40, 40)
			{
				FrameMaterial = materials[0], RVOMaterial = materials[0], AnchorsMaterial = materials[1], BlocksMaterial = materials[0],
				Assembly = new DBAssemblySerializer(db.Engine).GetAssemblies()[1]
			};
			project.AddTransit(filled);
			var indexed = new Cable { CableIndex = "K1", Diameter = 8 };
			project.AddCable(indexed);
			// Each cable goes into the filled transit with the module template that
			// GetApplicableModulesTemplates picks for its diameter, and AutoFill places them
			// afterwards.
			foreach (var cable in new[] { indexed, new Cable { MarkCable = mark } })
			{
				ModuleTemplate template;
				db.Templates.GetApplicableModulesTemplates(cable.Diameter, out template);
				filled.AddCable(cable, template);
			}
			// AutoFill must succeed with caps, or the layouts compared by later facts would lack
			// their modules.
			Assert.Equal(AutoFill.FillResult.Success, new AutoFill(filled).Execute(TypeModule.Cap));
			// This transit is added last but comes out at index 0, and the filled one moves to
			// index 1, which is where the other facts read them.
			project.AddTransit(new Transit(project, frames.First(x => x.IsRoundingStrength), 1, 1, 30, 30));
			return project;
		}

		internal static string Layout(Project p)
		{
			// Each transit becomes name;frame PK;rows;columns;margin;materials;assembly followed
			// by its blocks, modules (template, type, corners, position, cable) and cables, with |
			// between transits. Null materials, positions or cables print as empty, so unplaced
			// modules and unmarked cables still compare.
			return string.Join("|", p.Transits.Select(t => string.Join(";", t.Name, t.Template.PK, t.Rows, t.Columns, t.Margin.Left, t.FrameMaterial?.PK, t.AnchorsMaterial?.PK, t.Assembly?.Name,
				string.Join(",", t.Blocks.Select(b => b.Template.PK + "@" + b.Position.X + "," + b.Position.Y)),
				string.Join(",", t.Modules.Select(m => m.Template.PK + "/" + m.Type + "/" + m.RoundingCorners + "@" + m.Position?.X + "," + m.Position?.Y + "/" + m.Cable?.CableIndex + "/" + m.Cable?.Diameter)),
				string.Join(",", t.Cables.Select(c => c.CableIndex + "/" + c.Diameter + "/" + c.MarkCable?.Name)))));
		}

		[Fact]
		public void SavedProjectOpensWithTheSameLayout()
		{
			var project = NewProject(db, DbFixture.Unique("layout"));
			var en = new Language("en-US");
			project.SetString(en, StringType.DEV, 0, "Smith");
			Assert.True(serializer().Update(project));
			Assert.False(project.IsModifiedLocally);
			// The rounded frame must have produced modules with a corner radius, so the layout
			// comparison covers them.
			Assert.Contains(project.Transits[0].Modules, x => x.Template.RoundingRadius != 0);
			Assert.Equal(2, project.Cables.Count);

			var loaded = (Project)serializer().GetEntity(project.Id);
			Assert.Equal(Layout(project), Layout(loaded));
			// The opened project must share one Cable object between its cable list and the module
			// that holds it.
			Assert.Same(loaded.Cables.Single(x => x.CableIndex == "K1"), loaded.Transits[1].Modules.Single(x => x.Cable?.CableIndex == "K1").Cable);
			Assert.Equal("Smith", loaded.GetString(en, StringType.DEV));
			Assert.Equal(project.Strings.Count, loaded.Strings.Count);
			Assert.False(loaded.IsModifiedLocally);

			// Renaming the transit and clearing its modules on the opened copy checks that an
			// update also removes stored modules.
			loaded.Transits[1].Name = "renamed";
			loaded.Transits[1].ClearModules();
			Assert.True(serializer().Update(loaded));
			Assert.Equal(Layout(loaded), Layout((Project)serializer().GetEntity(project.Id)));
		}

		[Fact]
		public void ProjectsAreListedFilteredAndSorted()
		{
			var tag = DbFixture.Unique("list");
			foreach (var name in new[] { "a" + tag, "b" + tag })
				Assert.True(serializer().Update(new Project { Templates = db.Templates, Name = name }));

			// The filter is passed upper-cased and still finds both projects, so the search
			// ignores case; they come back a before b.
			var found = serializer(new Dictionary<string, object> { { "searchFilter", tag.ToUpper() } }).GetProjects();
			Assert.Equal(new[] { "a" + tag, "b" + tag }, found.Select(x => x.Name));
			Assert.Same(db.Templates, found[0].Templates);
			// Sorting by ModifiedDate descending puts b, saved later, first.
			var sorted = serializer(new Dictionary<string, object> { { "sortField", "ModifiedDate" }, { "order", "DESC" } }).GetProjects().Where(x => x.Name.EndsWith(tag));
			Assert.Equal(new[] { "b" + tag, "a" + tag }, sorted.Select(x => x.Name));
		}

		[Fact]
		public void SaveAsWritesANewProjectAndNamesStayUnique()
		{
			var original = NewProject(db, DbFixture.Unique("orig"));
			Assert.True(serializer().Update(original));
			var copy = (Project)serializer().GetEntity(original.Id);
			copy.DeleteTransit(copy.Transits[0]);

			// UnPersist turns the loaded copy into a new object, so Update inserts it under a new
			// id without the deleted transit, while the original keeps both transits.
			copy.UnPersist();
			Assert.Single(copy.Transits);
			copy.Name = DbFixture.Unique("saveas");
			Assert.True(serializer().Update(copy));
			Assert.NotEqual(original.Id, copy.Id);
			Assert.Equal(Layout(copy), Layout((Project)serializer().GetEntity(copy.Id)));
			Assert.Equal(Layout(original), Layout((Project)serializer().GetEntity(original.Id)));

			copy.UnPersist();
			copy.Name = original.Name;
			// Reusing the original name hits the unique project name; after the failure neither
			// the project nor its transit counts as persisted.
			var e = Assert.ThrowsAny<DbException>(() => serializer().Update(copy));
			Assert.Contains("projectname", e.Message.ToLower());
			Assert.False(copy.IsPersisted);
			Assert.False(copy.Transits[0].IsPersisted);
		}

		[Fact]
		public void XmlImportTakesTheDatabaseMaterials()
		{
			var source = NewProject(db, DbFixture.Unique("xml"));
			var xml = new XmlSerializer(typeof(Project));
			var writer = new StringWriter();
			xml.Serialize(writer, source);
			var project = (Project)xml.Deserialize(new StringReader(writer.ToString()));

			// As MainWindow.onProjectImport runs it.
			project.UpdateLinks();
			project.UpdateTemplates(db.Templates);
			project.Transits.ToList().ForEach(new DBTransitSerializer(db.Engine).SyncTransitWithGlobalData);
			project.UnPersist();
			project.UnPersistCablesMarks();
			project.Templates = db.Templates;

			var ru = new Language("ru-RU");
			// The anchors material has been reread through SyncTransitWithGlobalData and must
			// carry the same Russian name as the source; the project then saves as new because it
			// was unpersisted.
			var material = project.Transits[1].AnchorsMaterial.GetString(ru);
			Assert.NotEmpty(material);
			Assert.Equal(source.Transits[1].AnchorsMaterial.GetString(ru), material);
			Assert.True(serializer().Update(project));
		}

		[Fact]
		public void DeletedProjectIsGone()
		{
			var project = NewProject(db, DbFixture.Unique("delete"));
			Assert.True(serializer().Update(project));
			// The instance taken from the filtered list is the one deleted, so Delete works with
			// what listing loads.
			var listed = serializer(new Dictionary<string, object> { { "searchFilter", project.Name } }).GetProjects().Single();

			Assert.True(serializer().Delete(listed));
			Assert.Null(serializer().GetEntity(project.Id));
		}

		[Fact]
		public void StaleCopyIsNotSavedAndMergeLeavesTheConflict()
		{
			var project = NewProject(db, DbFixture.Unique("stale"));
			Assert.True(serializer().Update(project));
			// Both copies start at the same version, so saving the first makes the second stale.
			var first = (Project)serializer().GetEntity(project.Id);
			var second = (Project)serializer().GetEntity(project.Id);
			first.Name = DbFixture.Unique("first");
			first.Transits[0].Name = "changed first";
			Assert.True(serializer().Update(first));

			second.SpaceReserve = 20;
			var kept = second.Transits[0];
			var oldVersion = second.Version;
			// Update refuses the stale copy. Merge keeps its local values, puts the database ones
			// in DbCopy and leaves the same transit objects in place, now carrying the other
			// save's transit name.
			Assert.False(serializer().Update(second));
			Assert.True(serializer().Merge(second));
			Assert.True(second.IsConflictedState);
			Assert.Equal(first.Name, ((Project)second.DbCopy).Name);
			Assert.Same(kept, second.Transits[0]);
			Assert.Equal("changed first", kept.Name);

			// Still conflicted (its review was closed), the project keeps its values in the next merge.
			first.ContactDetails = new ContactDetails { CompanyName = "other" };
			Assert.True(serializer().Update(first));
			Assert.True(serializer().Merge(second));
			Assert.True(second.IsConflictedState);
			Assert.Equal(20, second.SpaceReserve);
			kept.DepthRVO = 99;

			// ResolveConflict(false) keeps the local values and takes the newer database version,
			// so Update now succeeds. The stored project has the local reserve and original name,
			// the other copy's transit name and the depth set after the merge.
			second.ResolveConflict(false);
			Assert.NotEqual(oldVersion, second.Version);
			Assert.True(serializer().Update(second));
			var stored = (Project)serializer().GetEntity(project.Id);
			Assert.Equal(20, stored.SpaceReserve);
			Assert.Equal(project.Name, stored.Name);
			Assert.Equal("changed first", stored.Transits[0].Name);
			Assert.Equal(99, stored.Transits[0].DepthRVO);
		}

		[Fact]
		public void MergeKeepsLocalRemovalsAndTheCablesOfATransitTakenFromTheDatabase()
		{
			var project = NewProject(db, DbFixture.Unique("merge"));
			Assert.True(serializer().Update(project));
			var first = (Project)serializer().GetEntity(project.Id);
			var second = (Project)serializer().GetEntity(project.Id);
			// Both copies change the second transit, so it conflicts; the first copy also renames
			// the first transit and changes a cable's diameter.
			foreach (var p in new[] { first, second })
				p.Transits[1].DepthRVO = p == first ? 100 : 120;
			first.Transits[0].Name = "changed first";
			first.Cables[0].Diameter = 9;
			Assert.True(serializer().Update(first));

			second.DeleteTransit(second.Transits[0]);
			second.DeleteCable(second.Cables[0]);
			Assert.False(serializer().Update(second));
			Assert.True(serializer().Merge(second));
			// The local removals survive Merge as Deleted entries, even though the other copy
			// changed those rows.
			Assert.Equal(DbSyncState.Deleted, second.Transits[0].SyncState);
			Assert.Equal(DbSyncState.Deleted, second.Cables[0].SyncState);
			second.Transits[1].ResolveConflict(true);
			Assert.Equal(100, second.Transits[1].DepthRVO);
			// After the transit takes the database side, its cables must be the project's own
			// objects found by id.
			Assert.All(second.Transits[1].Cables, c => Assert.Same(second.FindCableById(c.Id), c));
			Assert.True(serializer().Update(second));

			var stored = (Project)serializer().GetEntity(project.Id);
			Assert.Equal(new[] { project.Transits[1].Name }, stored.Transits.Select(x => x.Name));
			// Only the unindexed cable remains, shared by the one stored transit.
			Assert.Equal("", stored.Cables.Single().CableIndex);
			Assert.Same(stored.Cables[0], stored.Transits[0].Cables.Single());
		}

		[Fact]
		public void SavedOrderAndRemovalsComeBackWhenOpened()
		{
			var project = NewProject(db, DbFixture.Unique("order"));
			Assert.True(serializer().Update(project));
			var loaded = (Project)serializer().GetEntity(project.Id);
			// After the move the filled transit is first; the rounded one is then deleted but
			// stays listed until the project is saved.
			loaded.MoveTransit(0, 1);
			var removed = loaded.Transits[1];
			loaded.DeleteTransit(removed);
			var added = new Transit(loaded, db.Templates.FrameTemplates[0], 1, 1, 30, 30);
			loaded.AddTransit(added);
			loaded.DeleteTransit(added);
			// MainContext.DeleteTransit drops an unsaved transit at once.
			loaded.RemoveDeletedTransits(added);
			Assert.Equal(new[] { project.Transits[1], removed }.Select(x => x.Name), loaded.Transits.Select(x => x.Name));
			loaded.AddTransit(new Transit(loaded, db.Templates.FrameTemplates[0], 1, 1, 30, 30) { Name = "newest" });
			Assert.True(serializer().Update(loaded));

			var names = new[] { "newest", project.Transits[1].Name };
			// Update drops the deleted transit from the open project as well, and the new transit
			// stays in front, both in memory and when reopened.
			Assert.Equal(names, loaded.Transits.Select(x => x.Name));
			Assert.Equal(names, ((Project)serializer().GetEntity(project.Id)).Transits.Select(x => x.Name));
		}
	}
}
