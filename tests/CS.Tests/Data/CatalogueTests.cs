/*
 * Catalogue tests run against the shared database from DbFixture. One checks that assemblies are
 * filtered by a first side passed in the context. Another checks that frame weights follow the
 * grid and the material. The last pastes a transit serialized from another project: the pasted
 * copy must pick up the database's material, assembly and cable marks, and keep a foreign mark
 * unpersisted until the project is saved and reloaded.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using CS.DataLayer;
using CS.Engine.Serialization;
using Xunit;

namespace CS.Tests.Data
{
	[Collection("Data")]
	public class CatalogueTests
	{
		readonly DbFixture db;

		public CatalogueTests(DbFixture db)
		{
			this.db = db;
		}

		[Fact]
		public void AssembliesStartWithTheFirstSide()
		{
			var frame = db.Templates.FrameTemplates[0];
			var bolt = frame.AssemblyMethods.Single(x => x.PK == "BOLT");
			// The firstSide context key limits the result to assemblies whose first side is the
			// given method. For BOLT, the seeded catalogue yields two: one duplication and one
			// whose second side is RVO.
			var assemblies = new DBAssemblySerializer(db.Engine, new Dictionary<string, object> { { "firstSide", bolt } }).GetAssemblies();

			Assert.Equal(2, assemblies.Count);
			Assert.All(assemblies, x => Assert.Equal(bolt, x.FirstSide));
			Assert.Contains(assemblies, x => x.IsDuplication);
			Assert.Contains(assemblies, x => x.SecondSide.IsRVO);
		}

		[Fact]
		public void FrameWeightsFollowGridAndMaterial()
		{
			var project = new Project { Templates = db.Templates };
			var transit = new Transit(project, db.Templates.FrameTemplates[0], 2, 3, 40, 40);
			var materials = new DBMaterialSerializer(db.Engine).GetMaterials();
			// Each call builds a fresh serializer, passing the transit and the material through
			// the context, and asks for entity 0.
			FrameConfig config(Material m) => new DBFrameConfigSerializer(db.Engine, new Dictionary<string, object> { { "transit", transit }, { "material", m } }).GetEntity(0) as FrameConfig;

			var steel = config(materials.Single(x => x.PK == "Ст3"));
			Assert.Equal(6 + 3.2m * 6, steel.Weight);
			Assert.Equal(4.5m + 2.4m * 6, steel.WeightRVO);
			Assert.Equal(2.1m + 1.1m * 6, config(materials.Single(x => x.PK == "АМг5")).Weight);
			// With no material the weight equals the Ст3 weight, so steel is the result when no
			// material is given.
			Assert.Equal(steel.Weight, config(null).Weight);
		}

		[Fact]
		public void PastedTransitTakesTheCatalogueAndDatabaseObjects()
		{
			// The transit is copied through BinarySerializer, so the pasted transit holds its own
			// objects rather than the ones loaded from the database.
			var source = ProjectSerializerTests.NewProject(db, DbFixture.Unique("copy"));
			var copied = source.Transits.Single(x => x.Cables.Count > 0);
			var foreignMark = new MarkCable { Name = DbFixture.Unique("foreign"), Veins = "2x1", ExternalDiameter = 9 };
			copied.AddCable(new Cable { MarkCable = foreignMark }, null);
			var stream = new MemoryStream();
			BinarySerializer.Serialize(copied, stream);
			stream.Position = 0;

			var project = new Project { Templates = db.Templates, Name = DbFixture.Unique("paste") };
			var transit = BinarySerializer.Deserialize<Transit>(stream);
			transit.Project = project;
			transit.UpdateLinks();
			// Links and templates are restored before the sync. The transit itself is un-persisted
			// only after the sync, just before it joins the new project.
			transit.UpdateTemplates(db.Templates);
			new DBTransitSerializer(db.Engine).SyncTransitWithGlobalData(transit);
			transit.UnPersist();
			project.AddTransit(transit);

			var ru = new Language("ru-RU");
			Assert.Equal("сталь Ст3", transit.FrameMaterial.GetString(ru));
			Assert.NotEmpty(transit.Assembly.GetString(ru));
			// The one persisted mark in the source must come back as the database's copy with the
			// same version, while the foreign mark must still be unpersisted.
			var known = copied.Cables.Select(x => x.MarkCable).Single(x => x != null && x.IsPersisted);
			Assert.Equal(known.Version, transit.Cables.Single(x => x.MarkCable?.Name == known.Name).MarkCable.Version);
			Assert.False(transit.Cables.Single(x => x.MarkCable?.Name == foreignMark.Name).MarkCable.IsPersisted);

			// Saving and reloading must keep the project's layout, and the save is what stores the
			// foreign mark.
			Assert.True(new DBProjectSerializer(db.Engine).Update(project));
			var loaded = (Project)new DBProjectSerializer(db.Engine, new Dictionary<string, object> { { "templates", db.Templates } }).GetEntity(project.Id);
			Assert.Equal(ProjectSerializerTests.Layout(project), ProjectSerializerTests.Layout(loaded));
			Assert.True(loaded.Cables.Single(x => x.MarkCable?.Name == foreignMark.Name).MarkCable.IsPersisted);
		}
	}
}
