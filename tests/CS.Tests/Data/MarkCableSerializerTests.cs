/*
 * Checks the mark-of-cable data layer against the shared database fixture, with each fact going
 * through fresh DBMarkCableSerializer instances over the same engine. newMark stores a uniquely
 * named mark first, so each fact starts from a persisted row. The facts pin down several rules:
 * sort order comes from the context dictionary, an empty first entry is optional, duplicate names
 * and marks still in use raise database errors, and a stale copy can be neither saved nor deleted
 * until Merge and ResolveConflict have brought it up to date.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using CS.DataLayer;
using Xunit;

namespace CS.Tests.Data
{
	[Collection("Data")]
	public class MarkCableSerializerTests
	{
		readonly DbFixture db;

		public MarkCableSerializerTests(DbFixture db)
		{
			this.db = db;
		}

		/// <summary>
		/// Update must return true, so every caller gets a mark that is already stored and counts
		/// as persisted; the unique name keeps runs on the shared database apart.
		/// </summary>
		MarkCable newMark(decimal diameter = 10)
		{
			var mark = new MarkCable { Name = DbFixture.Unique("mark"), Veins = "3x1.5", ExternalDiameter = diameter };
			Assert.True(new DBMarkCableSerializer(db.Engine).Update(mark));
			return mark;
		}

		[Fact]
		public void MarksAreListedSortedAndNamesStayUnique()
		{
			var thin = newMark(1);
			var thick = newMark(999);
			Assert.True(thin.IsPersisted && !thin.IsModifiedLocally);

			var ctx = new Dictionary<string, object> { { "sortField", "ExternalDiameter" }, { "order", "DESC" } };
			var sorted = new DBMarkCableSerializer(db.Engine, ctx).GetMarksCables();
			var ids = sorted.Select(x => x.Id).ToList();
			Assert.True(ids.IndexOf(thick.Id) < ids.IndexOf(thin.Id));
			// With true the list starts with an empty entry; with false its count equals the
			// sorted list's, so the sort context changes the order but not which marks come back.
			var withEmpty = new DBMarkCableSerializer(db.Engine, null).GetMarksCables(true);
			Assert.True(withEmpty[0].IsEmpty);
			Assert.Equal(sorted.Count, new DBMarkCableSerializer(db.Engine, null).GetMarksCables(false).Count);

			var twin = new MarkCable { Name = thin.Name, Veins = thin.Veins };
			// A second mark with an existing name fails in the database; the message names the
			// unique constraint, and the mark stays unpersisted after the failed insert.
			var e = Assert.ThrowsAny<DbException>(() => new DBMarkCableSerializer(db.Engine).Update(twin));
			Assert.Contains("markname", e.Message.ToLower());
			Assert.False(twin.IsPersisted);
		}

		[Fact]
		public void MarkInUseCannotBeDeleted()
		{
			var project = ProjectSerializerTests.NewProject(db, DbFixture.Unique("marks"));
			Assert.True(new DBProjectSerializer(db.Engine).Update(project));
			var mark = project.Cables.Select(x => x.MarkCable).Single(x => x != null);

			var e = Assert.ThrowsAny<DbException>(() => new DBMarkCableSerializer(db.Engine).Delete(mark));
			Assert.Contains("foreign key constraint", e.Message.ToLower());
			Assert.NotNull(new DBMarkCableSerializer(db.Engine).GetEntity(mark.Id));
		}

		[Fact]
		public void StaleMarkIsNotSavedNorDeletedAndMergeLeavesTheConflict()
		{
			var mark = newMark();
			var other = (MarkCable)new DBMarkCableSerializer(db.Engine).GetEntity(mark.Id);
			other.ExternalDiameter = 12;
			Assert.True(new DBMarkCableSerializer(db.Engine).Update(other));

			var ser = new DBMarkCableSerializer(db.Engine);
			mark.ExternalDiameter = 11;
			// The other copy has already saved, so this one is stale and both Update and Delete
			// return false. Delete succeeds only after Merge and ResolveConflict(true), which
			// takes the database value 12.
			Assert.False(ser.Update(mark));
			Assert.False(ser.Delete(mark));
			Assert.True(ser.Merge(mark));
			Assert.True(mark.IsConflictedState);
			Assert.Equal(12, ((MarkCable)mark.DbCopy).ExternalDiameter);

			mark.ResolveConflict(true);
			Assert.Equal(12, mark.ExternalDiameter);
			Assert.True(ser.Delete(mark));
			Assert.Null(ser.GetEntity(mark.Id));
		}
	}
}
