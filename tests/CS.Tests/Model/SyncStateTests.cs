/*
 * Checks how edits and database conflicts move the sync state of cables, transits and the project.
 * storedTransit builds and fills a transit, then marks the project, the transit and every cable as
 * in sync, so later changes stand out. The conflict test sets a database copy with
 * SetConflictedState and resolves it either way.
 */
using System.Linq;
using CS.BusinessLayer;
using CS.BusinessLayer.Model;
using Xunit;

namespace CS.Tests.Model
{
    public class SyncStateTests
    {
        static Transit storedTransit(Project project)
        {
            var transit = TestCatalogue.AddTransit(project, 0, 1, 2);
            TestCatalogue.AddCables(transit, 20, 2);
            new AutoFill(transit).Execute(project.UseTypeModule);
            project.SetInSyncState();
            transit.SetInSyncState();
            // ToList makes the List ForEach method available for the cable sequence.
            project.Cables.ToList().ForEach(c => c.SetInSyncState());
            Assert.False(project.IsModifiedLocally);
            return transit;
        }

        [Fact]
        public void CableEdit_MarksCableTransitAndProjectModified()
        {
            var project = TestCatalogue.NewProject();
            var transit = storedTransit(project);

            transit.Cables[0].Diameter = 22;

            Assert.Equal(DbSyncState.Modified, transit.Cables[0].SyncState);
            Assert.Equal(DbSyncState.InSync, transit.Cables[1].SyncState);
            Assert.Equal(DbSyncState.Modified, transit.SyncState);
            // The project's own state stays InSync, yet IsModifiedLocally reports the change in a
            // transit below it.
            Assert.Equal(DbSyncState.InSync, project.SyncState);
            Assert.True(project.IsModifiedLocally);
        }

        [Fact]
        public void ResolveConflict_TakesTheDbCopyOrKeepsLocalChangesOverItsVersion()
        {
            var project = TestCatalogue.NewProject();
            var transit = storedTransit(project);
            // The copy constructor stands for the stored row, with a different depth and, after
            // SetFrame, three columns.
            var db = new Transit(project, transit) { DepthRVO = 150 };
            db.SetFrame(db.Template, 1, 3, 20, 25);
            // SetInSyncState with 5 gives the database copy version 5.
            db.SetInSyncState(5);
            transit.DepthRVO = 90;
            transit.SetConflictedState(db);
            Assert.True(transit.IsConflictedState);

            // With true, the database copy's values, version and layout replace the local ones and
            // the conflict is cleared.
            transit.ResolveConflict(true);
            Assert.Equal((150m, 3, 5L, DbSyncState.InSync), (transit.DepthRVO, transit.Columns, transit.Version, transit.SyncState));
            Assert.Null(transit.DbCopy);
            Assert.Equal(3, transit.Sections.Count);
            Assert.Equal(db.Blocks.Count, transit.Blocks.Count);
            Assert.Equal(db.Modules.Count, transit.Modules.Count);

            transit.DepthRVO = 90;
            var newer = new Transit(project, transit) { DepthRVO = 200 };
            newer.SetInSyncState(8);
            transit.SetConflictedState(newer);
            // With false, the local depth of 90 is kept. The version becomes the database's 8 and
            // NewVersion becomes 9, and the Modified state means the change still has to be
            // written.
            transit.ResolveConflict(false);
            Assert.Equal((90m, 8L, 9L, DbSyncState.Modified), (transit.DepthRVO, transit.Version, transit.NewVersion, transit.SyncState));
            Assert.Null(transit.DbCopy);
        }
    }
}
