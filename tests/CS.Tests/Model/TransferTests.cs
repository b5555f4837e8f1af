/*
 * Checks that a transit survives the two copy paths MainWindow uses: a binary round trip for copy
 * and paste, and an XML round trip of the whole project for export and import. Both paths end with
 * the same steps: relink, rebind templates to the catalogue and UnPersist. assertSameLayout then
 * compares the copy with its source, down to module positions and shared cables.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using CS.BusinessLayer.Model;
using CS.Engine.Serialization;
using Xunit;

namespace CS.Tests.Model
{
    /// <summary>
    /// Copy and paste of a transit, and the project XML export and import, as MainWindow runs them.
    /// </summary>
    public class TransferTests
    {
        static Transit filledTransit(Project project)
        {
            // This is a 1x2 transit with a custom 30 mm flange.
            var transit = TestCatalogue.AddTransit(project, 0, 1, 2, 30);
            TestCatalogue.AddCables(transit, 20, 4);
            // The 5 mm cable falls in the 20x20 range, and its index K-1 makes it a cable shared
            // through the project.
            TestCatalogue.AddCables(transit, 5, 1).Index = "K-1";
            transit.DepthRVO = 120;
            Assert.Equal(AutoFill.FillResult.Success, new AutoFill(transit).Execute(project.UseTypeModule));
            return transit;
        }

        static void assertSameLayout(Transit source, Transit copy, Project project)
        {
            Assert.Same(project, copy.Project);
            Assert.Same(project.Templates.FrameTemplates[0], copy.Template);
            Assert.Equal((source.Rows, source.Columns, source.Margin, source.DepthRVO), (copy.Rows, copy.Columns, copy.Margin, copy.DepthRVO));
            Assert.Equal(source.Sections.Keys, copy.Sections.Keys);
            Assert.Equal(source.Blocks.Select(b => b.LeftBottom), copy.Blocks.Select(b => b.LeftBottom));
            Assert.All(copy.Blocks, b => Assert.True(b.AssignedToSection));
            Assert.Equal(source.Modules.Select(m => (m.LeftBottom, m.Type, m.Template.PK, m.IsWithCable)),
                copy.Modules.Select(m => (m.LeftBottom, m.Type, m.Template.PK, m.IsWithCable)));
            // Each module template must be the catalogue's own instance, not a deserialized
            // duplicate.
            Assert.All(copy.Modules, m => Assert.Contains(project.Templates.ModuleTemplates, t => ReferenceEquals(t, m.Template)));
            // Every cable of the copy is its own and sealed by exactly one of its modules.
            Assert.Equal(5, copy.Cables.Count);
            Assert.All(copy.Cables, c => Assert.Single(copy.Modules, m => ReferenceEquals(m.Cable, c)));
            // Looking up K-1 through the project and through the copy must return the same object.
            Assert.Same(project.FindCableByIndex("K-1", null), copy.FindCableByIndex("K-1", null));
            Assert.True(copy.IsCorrectPacking);
            // An Id of 0 marks the copy as never stored, which is also why it counts as locally
            // modified.
            Assert.Equal(0, copy.Id);
            Assert.True(copy.IsModifiedLocally);
        }

        [Fact]
        public void CopyAndInsertTransit_PastesAWholeTransitUnderANewName()
        {
            var project = TestCatalogue.NewProject();
            var source = filledTransit(project);
            // A non-zero Id lets the test show that UnPersist resets it.
            source.Id = 7;
            var stream = new MemoryStream();
            BinarySerializer.Serialize(source, stream);
            stream.Position = 0;

            var transit = BinarySerializer.Deserialize<Transit>(stream);
            // Project is set before UpdateLinks, which is followed by template rebinding,
            // UnPersist and a fresh name, before the transit joins the project.
            transit.Project = project;
            transit.UpdateLinks();
            transit.UpdateTemplates(project.Templates);
            transit.UnPersist();
            transit.Name = project.UniqueTransitName;
            project.AddTransit(transit);

            Assert.Equal(2, project.Transits.Count);
            Assert.NotEqual(source.Name, transit.Name);
            assertSameLayout(source, transit, project);
            // The four unindexed cables are the copy's own; the indexed one is shared.
            Assert.Equal(9, project.Cables.Count);
        }

        [Fact]
        public void ProjectCopy_KeepsEachModulesTypeAndRoundedCorners()
        {
            var source = TestCatalogue.NewProject();
            source.UseSealModules = true;
            var transit = TestCatalogue.AddTransit(source, 2, 1, 1);
            TestCatalogue.AddCables(transit, 20, 2);
            Assert.Equal(AutoFill.FillResult.Success, new AutoFill(transit).Execute(source.UseTypeModule));

            // The copy constructor is the project-level copy path, checked here on the rounded
            // frame with sealing stubs.
            var copy = new Project(source).Transits.Single();
            Assert.Equal(transit.Modules.Select(m => (m.LeftBottom, m.Type, m.RoundingCorners)),
                copy.Modules.Select(m => (m.LeftBottom, m.Type, m.RoundingCorners)));
        }

        [Fact]
        public void ProjectExportAndImport_RestoresTransitsAgainstTheCatalogue()
        {
            var source = TestCatalogue.NewProject();
            var transit = filledTransit(source);
            var ser = new XmlSerializer(typeof(Project));
            var writer = new StringWriter();
            ser.Serialize(writer, source);
            // The XML goes through UTF-8 bytes with a byte order mark, and the reader below
            // detects it.
            var bytes = new UTF8Encoding(true).GetBytes(writer.ToString());

            var project = (Project)ser.Deserialize(new StreamReader(new MemoryStream(bytes), true));
            project.Name = "imported";
            project.UpdateLinks();
            project.UpdateTemplates(source.Templates);
            project.UnPersist();
            project.UnPersistCablesMarks();
            // The catalogue is set only after the deserialized objects have been rebound to it.
            project.Templates = source.Templates;

            Assert.Equal("imported", project.Name);
            Assert.Equal(source.UseSealModules, project.UseSealModules);
            Assert.Equal(5, project.Cables.Count);
            var imported = project.Transits.Single();
            Assert.Equal(transit.Name, imported.Name);
            assertSameLayout(transit, imported, project);
        }
    }
}
