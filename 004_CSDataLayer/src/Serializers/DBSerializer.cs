using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using CS.BusinessLayer;

namespace CS.DataLayer
{
	/// <summary>
	/// Base of the serializers whose entities the windows save: Update writes under the version
	/// that was read, Merge hands the stored copy to the entity, Delete removes a row that is not
	/// newer than the entity. The context carries the window's keys (sortField, order, ...).
	/// </summary>
	public abstract class DBSerializer
	{
		protected readonly DbEngine engine;
		protected readonly IDictionary<string, object> ctx;

		protected DBSerializer(DbEngine engine, IDictionary<string, object> ctx)
		{
			this.engine = engine;
			this.ctx = ctx ?? new Dictionary<string, object>();
		}

		protected T Ctx<T>(string key) where T : class
		{
			object value;
			return ctx.TryGetValue(key, out value) ? value as T : null;
		}

		/// <summary>
		/// ORDER BY clause from the context's sortField (one of the given columns, else the first)
		/// and order (DESC, else ascending).
		/// </summary>
		protected string OrderBy(params string[] columns)
		{
			var field = Ctx<string>("sortField");
			var column = columns.FirstOrDefault(x => x.Equals(field, StringComparison.OrdinalIgnoreCase)) ?? columns[0];
			return " ORDER BY " + column + ("DESC".Equals(Ctx<string>("order"), StringComparison.OrdinalIgnoreCase) ? " DESC" : " ASC") + ", Id";
		}

		public abstract DatabaseEntity GetEntity(long id);

		/// <summary>
		/// False when the stored row is newer than the one the entity was read from.
		/// </summary>
		public abstract bool Update(DatabaseEntity entity);

		/// <summary>
		/// The stored copy (null when it was deleted) becomes the entity's DbCopy in the conflicted
		/// state, for the window to resolve.
		/// </summary>
		public virtual bool Merge(DatabaseEntity entity)
		{
			if (!entity.IsPersisted)
				return false;
			var stored = GetEntity(entity.Id);
			entity.BeginMerge();
			entity.SetConflictedState(stored);
			return true;
		}

		/// <summary>
		/// False when the stored row is newer than the entity; a row already gone counts as deleted.
		/// </summary>
		public bool Delete(DatabaseEntity entity)
		{
			return !entity.IsPersisted || DbWriter.Run(engine, w => delete(w, entity));
		}

		private protected virtual bool delete(DbWriter w, DatabaseEntity entity)
		{
			return w.Delete(entity);
		}
	}

	/// <summary>
	/// One write transaction. New rows give their entities Ids at once (IsInsertingNew until the
	/// end); a rollback gives the old Ids back, a commit sets every written entity in sync.
	/// </summary>
	internal sealed class DbWriter
	{
		readonly DbEngine engine;
		readonly List<Tuple<DatabaseEntity, long>> inserted = new List<Tuple<DatabaseEntity, long>>();
		readonly List<Action> committed = new List<Action>();

		DbWriter(DbEngine engine)
		{
			this.engine = engine;
		}

		internal DbTransaction Tx { get; private set; }

		internal static bool Run(DbEngine engine, Func<DbWriter, bool> work)
		{
			var w = new DbWriter(engine);
			bool ok = false;
			try
			{
				ok = engine.Write(tx =>
				{
					w.Tx = tx;
					return work(w);
				});
			}
			finally
			{
				foreach (var pair in w.inserted)
				{
					if (!ok)
						pair.Item1.Id = pair.Item2;
					pair.Item1.IsInsertingNew = false;
				}
			}
			if (ok)
				w.committed.ForEach(x => x());
			return ok;
		}

		internal int Exec(string sql, params object[] values)
		{
			return engine.Exec(Tx, sql, values);
		}

		internal List<T> Query<T>(string sql, Func<DbDataReader, T> map, params object[] values)
		{
			return engine.Query(Tx, sql, map, values);
		}

		/// <summary>
		/// Inserts a new entity, or updates its row where the stored version is the one it was read
		/// with (under a row lock when the entity asks for it).
		/// </summary>
		internal bool Save(DatabaseEntity e, string columns, params object[] values)
		{
			if (!e.IsPersisted)
			{
				Insert(e, columns, values);
				return true;
			}
			if (e.UseDbLocks && storedVersion(e) != e.Version)
				return false;
			var names = columns.Split(',').Select(x => x.Trim()).ToList();
			var set = string.Join(", ", names.Select((x, i) => x + " = @p" + i));
			int n = names.Count;
			long version = e.Version + 1;
			var sql = string.Format("UPDATE {0} SET {1}, Version = @p{2} WHERE Id = @p{3} AND Version = @p{4}", DbEngine.TableOf(e.GetType()), set, n, n + 1, n + 2);
			if (Exec(sql, values.Concat(new object[] { version, e.Id, e.Version }).ToArray()) == 0)
				return false;
			committed.Add(() => e.SetInSyncState(version));
			return true;
		}

		/// <summary>
		/// Writes the entity as a new row whatever its Id.
		/// </summary>
		internal void Insert(DatabaseEntity e, string columns, params object[] values)
		{
			long version = e.Version + 1;
			var id = engine.Insert(Tx, DbEngine.TableOf(e.GetType()), columns + ", Version", values.Concat(new object[] { version }).ToArray());
			Attach(e, id, version);
		}

		/// <summary>
		/// Gives the entity the Id of a stored row; it takes the version once the transaction commits.
		/// </summary>
		internal void Attach(DatabaseEntity e, long id, long version)
		{
			inserted.Add(Tuple.Create(e, e.Id));
			e.Id = id;
			e.IsInsertingNew = true;
			committed.Add(() => e.SetInSyncState(version));
		}

		internal bool Delete(DatabaseEntity e)
		{
			var stored = storedVersion(e);
			if (stored == null)
				return true;
			if (stored != e.Version)
				return false;
			Exec("DELETE FROM " + DbEngine.TableOf(e.GetType()) + " WHERE Id = @p0", e.Id);
			return true;
		}

		long? storedVersion(DatabaseEntity e)
		{
			var sql = "SELECT Version FROM " + DbEngine.TableOf(e.GetType()) + " WHERE Id = @p0" + (e.UseDbLocks ? " FOR UPDATE" : "");
			return Query(sql, r => (long?)r.L("Version"), e.Id).FirstOrDefault();
		}
	}
}
