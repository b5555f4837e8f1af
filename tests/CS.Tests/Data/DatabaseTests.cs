/*
 * Tests that work on whole databases. The first creates a fresh PostgreSQL database and checks
 * that CreateDatabase fills it with schema, catalogue, languages, localized strings and the
 * current schema version, then checks that lowering the stored version is reported. The second
 * checks CheckConnection's result and message for the live test database, a missing database and
 * an Oracle address.
 */
using System.Linq;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Model;
using CS.DataLayer;
using CS.DataLayer.Oracle;
using CS.DataLayer.PgSql;
using CS.Tests.Model;
using Xunit;
using static CS.BusinessLayer.ParamTables.FrameTemplate;

namespace CS.Tests.Data
{
	[Collection("Data")]
	public class DatabaseTests
	{
		[Fact]
		public void EmptyDatabaseGetsSchemaCatalogueAndVersion()
		{
			// The unique name keeps runs apart. The finally block drops the database WITH (FORCE),
			// which ends the engine's open connections so the drop is not refused.
			var name = DbFixture.Unique("cs_test_new_");
			DbFixture.Sql("CREATE DATABASE " + name);
			try
			{
				var engine = PgSqlDbEngine.CreateInstance(DbFixture.Details(name));
				Assert.True(engine.IsDatabaseEmpty());
				engine.CreateDatabase();
				Assert.False(engine.IsDatabaseEmpty());
				Assert.Equal(DbEngine.DATABASE_VERSION, engine.GetDatabaseVersion());

				var languages = new DBLanguageSerializer(engine).GetLanguages();
				Assert.Equal(new[] { "ru-RU", "en-US" }, languages.Select(x => x.Code));
				var templates = new DBTemplatesSerializer(engine).GetTemplates();
				var frames = templates.FrameTemplates;
				Assert.Contains(frames, x => x.Type == TypeFrame.Normal);
				Assert.Contains(frames, x => x.Type == TypeFrame.Strength);
				Assert.Contains(frames, x => x.IsRound && x.RoundHasFlange);
				Assert.Contains(frames, x => x.IsRound && !x.RoundHasFlange);
				var rounded = frames.Where(x => x.Type == TypeFrame.RoundingStrength).ToList();
				// Rounding-strength frames must come in exactly these three subtypes, in this
				// order, and each inner rounding radius must have a matching rounding module
				// template.
				Assert.Equal(new[] { FrameSubType.R20_30, FrameSubType.R40_50, FrameSubType.R40_56 }, rounded.Select(x => x.SubType));
				Assert.All(rounded, x => Assert.NotNull(templates.GetRoundingModuleTemplate(x.InnerRoundingRadius)));
				// Every frame kind the journal import offers has a frame that takes the cables.
				foreach (var (type, subType) in new[] { (TypeFrame.Pedestal, FrameSubType.NotRounded), (TypeFrame.AutoMount, FrameSubType.NotRounded),
					(TypeFrame.RoundingStrength, FrameSubType.R40_50), (TypeFrame.RoundingStrength, FrameSubType.R40_56) })
				{
					// Each type and subtype pair gets a new transit in a new project. AutoFit must
					// choose a frame of exactly that type and subtype and place every module.
					var transit = new Transit(new Project { Templates = templates });
					TestCatalogue.AddCables(transit, 12, 3);
					transit.AutoFit(type, subType);
					Assert.Equal((type, subType), (transit.Template.Type, transit.Template.SubType));
					Assert.All(transit.Modules, x => Assert.True(x.IsPlaced));
				}
				// Every frame needs at least one assembly method, and every rectangular frame
				// needs a block template for its sections.
				Assert.All(frames, x => Assert.NotEmpty(x.AssemblyMethods));
				Assert.All(frames.Where(x => x.IsRectangle), x => Assert.NotNull(x.SectionTemplate.BlockTemplate));

				var materials = new DBMaterialSerializer(engine).GetMaterials();
				var assemblies = new DBAssemblySerializer(engine).GetAssemblies();
				foreach (var language in languages)
					foreach (StringType type in new[] { StringType.SchemeName, StringType.AppUIName, StringType.ShortSpecName, StringType.SpecName })
					{
						// Every localizable entity must have a nonempty string in each language
						// for all four string types. A module template passes when either of its
						// two variants is nonempty.
						Assert.All(frames.Cast<CS.BusinessLayer.LocalizableEntity>().Concat(templates.BlockTemplates).Concat(materials).Concat(assemblies)
							.Concat(assemblies.Select(x => x.FirstSide)), x => Assert.NotEmpty(x.GetString(language, type)));
						Assert.All(templates.ModuleTemplates, x => Assert.NotEmpty(x.GetString(language, type, 1) + x.GetString(language, type, 2)));
					}
				// languages[1] is en-US, as asserted above. The spec name keeps its {0}x{1}
				// placeholders, while the UI name has none.
				Assert.Equal("Frame RVM 1 {0}x{1}", frames[0].GetString(languages[1], StringType.SpecName));
				Assert.Equal("Frame RVM 1", frames[0].GetString(languages[1], StringType.AppUIName));

				// The name argument runs the statement on the new database, not on the shared test
				// one.
				DbFixture.Sql("UPDATE SchemaVersion SET Version = 0", name);
				Assert.True(engine.GetDatabaseVersion() < DbEngine.DATABASE_VERSION);
			}
			finally
			{
				DbFixture.Sql("DROP DATABASE " + name + " WITH (FORCE)");
			}
		}

		[Fact]
		public void CheckConnectionTellsWhetherTheServerAnswers()
		{
			string message = null;
			// The default test database must answer. The missing database must fail, with a
			// message that names it.
			Assert.True(PgSqlDbEngine.CreateInstance(DbFixture.Details()).CheckConnection(ref message, true));
			Assert.False(PgSqlDbEngine.CreateInstance(DbFixture.Details("cs_test_missing")).CheckConnection(ref message, true));
			Assert.Contains("cs_test_missing", message);

			// The Oracle details reuse the test host and credentials, with database XE on port
			// 1521. The check must fail and leave a nonempty message.
			var oracle = DbFixture.Details("XE");
			oracle.ServerType = DB_SERVER_TYPE.Oracle;
			oracle.Port = 1521;
			message = null;
			Assert.False(OracleDbEngine.CreateInstance(oracle).CheckConnection(ref message, true));
			Assert.False(string.IsNullOrEmpty(message));
		}
	}
}
