using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using CS.BusinessLayer;
using CS.BusinessLayer.ParamTables;

namespace CS.DataLayer
{
	/// <summary>
	/// Cable marks. A name with its veins is unique (constraint uq_markname); a mark that cables use
	/// is kept by the foreign key fk_cables_markname. Marks are written under a row lock.
	/// </summary>
	public class DBMarkCableSerializer : DBSerializer
	{
		public DBMarkCableSerializer(DbEngine engine, IDictionary<string, object> ctx = null) : base(engine, ctx) { }

		/// <summary>
		/// Sorted by the context's sortField (Name, Veins or ExternalDiameter) and order.
		/// </summary>
		public ObservableCollection<MarkCable> GetMarksCables()
		{
			return new ObservableCollection<MarkCable>(engine.Query(null, "SELECT * FROM MarksCables" + OrderBy("Name", "Veins", "ExternalDiameter"), read));
		}

		/// <summary>
		/// With withEmpty an empty mark comes first, for "no mark".
		/// </summary>
		public ObservableCollection<MarkCable> GetMarksCables(bool withEmpty)
		{
			var marks = GetMarksCables();
			if (withEmpty)
				marks.Insert(0, new MarkCable());
			return marks;
		}

		public override DatabaseEntity GetEntity(long id)
		{
			return engine.Query(null, "SELECT * FROM MarksCables WHERE Id = @p0", read, id).FirstOrDefault();
		}

		internal static MarkCable read(DbDataReader r)
		{
			return r.Synced(new MarkCable { Name = r.S("Name"), Veins = r.S("Veins"), ExternalDiameter = r.D("ExternalDiameter") });
		}

		public override bool Update(DatabaseEntity entity)
		{
			var mark = (MarkCable)entity;
			return DbWriter.Run(engine, w => w.Save(mark, "Name, Veins, ExternalDiameter", mark.Name, mark.Veins, mark.ExternalDiameter));
		}

		/// <summary>
		/// Id of the stored mark with the same name and veins, writing the mark when there is none.
		/// </summary>
		internal static long? Attach(DbWriter w, MarkCable mark)
		{
			if (mark == null || mark.IsEmpty)
				return null;
			if (!mark.IsPersisted)
			{
				var stored = w.Query("SELECT Id, Version FROM MarksCables WHERE Name = @p0 AND Veins = @p1", r => new[] { r.L("Id"), r.L("Version") }, mark.Name, mark.Veins).FirstOrDefault();
				if (stored != null)
					w.Attach(mark, stored[0], stored[1]);
				else
					w.Insert(mark, "Name, Veins, ExternalDiameter", mark.Name, mark.Veins, mark.ExternalDiameter);
			}
			return mark.Id;
		}
	}
}
