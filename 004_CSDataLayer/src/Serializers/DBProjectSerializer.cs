using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using CS.BusinessLayer;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;
using CS.Engine.Geometry;

namespace CS.DataLayer
{
	/// <summary>
	/// Projects with their transits, modules, blocks, cables and links. The context key templates
	/// (the catalogue) links loaded projects to it; sortField (Name, CreateDate, ModifiedDate), order
	/// and searchFilter shape GetProjects. Project names are unique (constraint uq_projectname).
	/// </summary>
	public class DBProjectSerializer : DBSerializer
	{
		const string PROJECT_COLUMNS = "Name, UseSealModules, UseClampingDevice, SpaceReserve, CompanyName, ObjectName, PhoneNumber, PersonName, CreateDate, ModifiedDate";
		const string TRANSIT_COLUMNS = "ProjectId, Name, OrderNum, FrameTemplateId, RowsNo, ColumnsNo, MarginLeft, MarginBottom, IsFlangeHoles, DepthRVO, AssemblyId, FrameMaterialId, RVOMaterialId, BlocksMaterialId, AnchorsMaterialId";

		public DBProjectSerializer(DbEngine engine, IDictionary<string, object> ctx = null) : base(engine, ctx) { }

		/// <summary>
		/// The projects alone (no transits or cables), for the project lists.
		/// </summary>
		public ObservableCollection<Project> GetProjects()
		{
			var templates = Ctx<Templates>("templates");
			var filter = Ctx<string>("searchFilter");
			var sql = "SELECT * FROM Projects" + (string.IsNullOrEmpty(filter) ? "" : " WHERE UPPER(Name) LIKE @p0") + OrderBy("Name", "CreateDate", "ModifiedDate");
			var args = string.IsNullOrEmpty(filter) ? new object[0] : new object[] { "%" + filter.ToUpper() + "%" };
			return new ObservableCollection<Project>(engine.Query(null, sql, r => readProject(r, templates), args));
		}

		public override DatabaseEntity GetEntity(long id)
		{
			return load(id, Ctx<Templates>("templates"));
		}

		/// <summary>
		/// Gives a new project the default title-block strings of every language the database has.
		/// </summary>
		public void InitTranslations(Project project)
		{
			foreach (var language in new DBLanguageSerializer(engine).GetLanguages())
				foreach (var pair in project.DEFAULT_TRANSLATIONS.Where(x => x.Key.Language.Equals(language)))
					if (!project.Strings.ContainsKey(pair.Key))
						project.Strings[new Translation(language, pair.Key.Type, pair.Key.Param)] = pair.Value;
		}

		static Project readProject(DbDataReader r, Templates templates)
		{
			return r.Synced(new Project
			{
				Templates = templates,
				Name = r.S("Name"),
				UseSealModules = r.B("UseSealModules"),
				UseClampingDevice = r.B("UseClampingDevice"),
				SpaceReserve = r.D("SpaceReserve"),
				ContactDetails = new ContactDetails { CompanyName = r.S("CompanyName"), ObjectName = r.S("ObjectName"), PhoneNumber = r.S("PhoneNumber"), PersonName = r.S("PersonName") },
				CreateDate = r.T("CreateDate"),
				ModifiedDate = r.T("ModifiedDate")
			});
		}

		/// <summary>
		/// The whole project; each transit's cables, modules and blocks come when first read.
		/// </summary>
		Project load(long id, Templates templates)
		{
			var project = engine.Query(null, "SELECT * FROM Projects WHERE Id = @p0", r => readProject(r, templates), id).FirstOrDefault();
			if (project == null)
				return null;
			engine.LoadStrings(new[] { project });
			var marks = engine.Query(null, "SELECT * FROM MarksCables WHERE Id IN (SELECT MarkCableId FROM Cables WHERE ProjectId = @p0)", DBMarkCableSerializer.read, id);
			foreach (var cable in engine.Query(null, "SELECT * FROM Cables WHERE ProjectId = @p0 ORDER BY Id", r => r.Synced(new Cable
				{
					CableIndex = r.S("CableIndex"),
					Diameter = r.D("Diameter"),
					MarkCable = marks.FirstOrDefault(x => x.Id == r.NL("MarkCableId"))
				}), id))
				project.AddCable(cable, false);
			var materials = new DBMaterialSerializer(engine).GetMaterials();
			var assemblies = new DBAssemblySerializer(engine).GetAssemblies();
			var loader = new TransitLoader(engine, templates);
			foreach (var transit in engine.Query(null, "SELECT * FROM Transits WHERE ProjectId = @p0 ORDER BY OrderNum, Id", r =>
				{
					var t = new Transit
					{
						Project = project,
						Name = r.S("Name"),
						OrderNum = r.I("OrderNum"),
						IsFlangeHoles = r.B("IsFlangeHoles"),
						DepthRVO = r.D("DepthRVO"),
						Assembly = assemblies.FirstOrDefault(x => x.Id == r.NL("AssemblyId")),
						FrameMaterial = materials.FirstOrDefault(x => x.Id == r.NL("FrameMaterialId")),
						RVOMaterial = materials.FirstOrDefault(x => x.Id == r.NL("RVOMaterialId")),
						BlocksMaterial = materials.FirstOrDefault(x => x.Id == r.NL("BlocksMaterialId")),
						AnchorsMaterial = materials.FirstOrDefault(x => x.Id == r.NL("AnchorsMaterialId"))
					};
					t.SetFrame(templates.FrameTemplates.First(x => x.Id == r.L("FrameTemplateId")), r.I("RowsNo"), r.I("ColumnsNo"), r.D("MarginLeft"), r.D("MarginBottom"), false);
					return r.Synced(t);
				}, id))
			{
				transit.LazyLoader = loader;
				project.AddTransit(transit, false, true);
			}
			return project;
		}

		#region Update
		/// <summary>
		/// Writes the project, its strings, cables and transits in one transaction. The project row
		/// guards the whole: false when it was stored again since it was read. A transit whose
		/// filling was loaded and changed gets its modules, blocks and cable links written anew.
		/// </summary>
		public override bool Update(DatabaseEntity entity)
		{
			var project = (Project)entity;
			// Each transit is stored at its place in the list, so moves and sorts are kept.
			for (int i = 0; i < project.Transits.Count; i++)
				project.Transits[i].OrderNum = i;
			if (project.IsPersisted && !project.IsModifiedLocally)
				return true;
			bool isNew = !project.IsPersisted;
			var now = DateTime.Now;
			if (!DbWriter.Run(engine, w => writeProject(w, project, isNew ? now : project.CreateDate, now)))
				return false;
			if (isNew)
				project.CreateDate = now;
			project.ModifiedDate = now;
			project.RemoveDeletedTransits();
			project.RemoveDeletedCables();
			return true;
		}

		bool writeProject(DbWriter w, Project p, DateTime created, DateTime now)
		{
			var c = p.ContactDetails;
			if (!w.Save(p, PROJECT_COLUMNS, p.Name, p.UseSealModules, p.UseClampingDevice, p.SpaceReserve, c.CompanyName, c.ObjectName, c.PhoneNumber, c.PersonName, created, now))
				return false;
			deleteStrings(w, p);
			foreach (var pair in p.Strings)
				w.Exec("INSERT INTO Translations (TableName, EntityId, LanguageId, StringType, Param, Value) SELECT @p0, @p1, Id, @p2, @p3, @p4 FROM Languages WHERE Code = @p5",
					DbEngine.TableOf(typeof(Project)), p.Id, pair.Key.Type, pair.Key.Param, pair.Value, pair.Key.Language.Code);

			foreach (var cable in p.Cables)
			{
				if (cable.SyncState == DbSyncState.Deleted)
				{
					if (!w.Delete(cable))
						return false;
				}
				else if ((!cable.IsPersisted || cable.IsModifiedLocally) &&
					!w.Save(cable, "ProjectId, CableIndex, Diameter, MarkCableId", p.Id, cable.CableIndex, cable.Diameter, DBMarkCableSerializer.Attach(w, cable.MarkCable)))
					return false;
			}

			foreach (var t in p.Transits)
			{
				if (t.SyncState == DbSyncState.Deleted)
				{
					if (!w.Delete(t))
						return false;
					continue;
				}
				// A transit not yet loaded keeps its stored filling.
				bool filling = t.LazyLoader == null && (!t.IsPersisted || t.IsModifiedLocally || t.Modules.Any(isChanged) || t.Blocks.Any(isChanged));
				if (!filling && !t.IsModifiedLocally)
					continue;
				if (!w.Save(t, TRANSIT_COLUMNS, p.Id, t.Name, t.OrderNum, t.Template.Id, t.Rows, t.Columns, t.Margin.Left, t.Margin.Bottom, t.IsFlangeHoles, t.DepthRVO,
						t.Assembly?.Id, t.FrameMaterial?.Id, t.RVOMaterial?.Id, t.BlocksMaterial?.Id, t.AnchorsMaterial?.Id))
					return false;
				if (filling)
					writeFilling(w, t);
			}
			return true;
		}

		static bool isChanged(DatabaseEntity e)
		{
			return !e.IsPersisted || e.IsModifiedLocally;
		}

		static long? cableId(Cable cable)
		{
			return cable != null && cable.IsPersisted && cable.SyncState != DbSyncState.Deleted ? cable.Id : (long?)null;
		}

		static void writeFilling(DbWriter w, Transit t)
		{
			foreach (var table in new[] { "Modules", "Blocks", "CableTransits" })
				w.Exec("DELETE FROM " + table + " WHERE TransitId = @p0", t.Id);
			foreach (var id in t.Cables.Select(cableId).Where(x => x.HasValue).Distinct())
				w.Exec("INSERT INTO CableTransits (CableId, TransitId) VALUES (@p0, @p1)", id, t.Id);
			foreach (var b in t.Blocks)
				w.Insert(b, "TransitId, BlockTemplateId, PosX, PosY", t.Id, b.Template.Id, b.Position?.X, b.Position?.Y);
			foreach (var m in t.Modules)
				w.Insert(m, "TransitId, ModuleTemplateId, Type, PosX, PosY, RoundingCorners, CableId", t.Id, m.Template.Id, m.Type, m.Position?.X, m.Position?.Y, m.RoundingCorners, cableId(m.Cable));
		}

		static void deleteStrings(DbWriter w, Project p)
		{
			w.Exec("DELETE FROM Translations WHERE TableName = @p0 AND EntityId = @p1", DbEngine.TableOf(typeof(Project)), p.Id);
		}

		private protected override bool delete(DbWriter w, DatabaseEntity entity)
		{
			deleteStrings(w, (Project)entity);
			return w.Delete(entity);
		}
		#endregion

		/// <summary>
		/// Hands the stored copy to the project and its children. The project takes the stored one
		/// at once unless it was changed itself; cables and transits changed on both sides are left
		/// conflicted for the windows, the others take the stored copy in place, stored ones new here join,
		/// and the ones removed here stay removed.
		/// </summary>
		public override bool Merge(DatabaseEntity entity)
		{
			var project = (Project)entity;
			if (!project.IsPersisted)
				return false;
			var stored = load(project.Id, project.Templates);
			project.BeginMerge();
			if (stored == null || stored.Version != project.Version)
			{
				bool changed = project.SyncState != DbSyncState.InSync;
				project.SetConflictedState(stored);
				if (!changed && stored != null)
					project.ResolveConflict(true);
			}
			if (stored == null)
				return true;

			foreach (var cable in project.Cables.Where(x => x.IsPersisted).ToList())
			{
				var dbCable = stored.FindCableById(cable.Id);
				if (dbCable != null && dbCable.Version == cable.Version || keepDeleted(cable, dbCable))
					continue;
				bool changed = cable.IsModifiedLocally;
				cable.SetConflictedState(dbCable);
				if (!changed && dbCable != null)
					cable.ResolveConflict(true);
			}
			foreach (var dbCable in stored.Cables.Where(x => project.FindCableById(x.Id) == null))
				project.AddCable(dbCable, false);

			foreach (var transit in project.Transits.Where(x => x.IsPersisted).ToList())
			{
				var dbTransit = stored.FindTransitById(transit.Id);
				if (dbTransit != null && dbTransit.Version == transit.Version || keepDeleted(transit, dbTransit))
					continue;
				// The stored copy loads its filling with the open project's cables.
				if (dbTransit != null)
					dbTransit.Project = project;
				bool changed = transit.IsModifiedLocally;
				transit.SetConflictedState(dbTransit);
				if (!changed && dbTransit != null)
					transit.ResolveConflict(true);
			}
			foreach (var dbTransit in stored.Transits.Where(x => project.FindTransitById(x.Id) == null).ToList())
				project.AddTransit(dbTransit, false, true);
			return true;
		}

		/// <summary>
		/// A row removed here stays removed: it takes the stored version, so the save deletes it.
		/// </summary>
		static bool keepDeleted(DatabaseEntity local, DatabaseEntity stored)
		{
			if (local.SyncState != DbSyncState.Deleted)
				return false;
			local.Version = stored?.Version ?? local.Version;
			local.SetLocallyDeletedState();
			return true;
		}

		/// <summary>
		/// Loads a transit's cable links, blocks and modules, linking cables to its project's.
		/// </summary>
		class TransitLoader : ILazyLoadProvider
		{
			readonly DbEngine engine;
			readonly Templates templates;

			public TransitLoader(DbEngine engine, Templates templates)
			{
				this.engine = engine;
				this.templates = templates;
			}

			static Position position(DbDataReader r)
			{
				var x = r.ND("PosX");
				return x.HasValue ? new Position(x.Value, r.ND("PosY").Value) : null;
			}

			public void LoadEntity(DatabaseEntity entity)
			{
				var t = (Transit)entity;
				foreach (var id in engine.Query(null, "SELECT CableId FROM CableTransits WHERE TransitId = @p0 ORDER BY Id", r => r.L("CableId"), t.Id))
				{
					var cable = t.Project.FindCableById(id);
					if (cable != null)
						t.AddCable(cable, null, false);
				}
				foreach (var block in engine.Query(null, "SELECT * FROM Blocks WHERE TransitId = @p0 ORDER BY Id", r => r.Synced(new Block(templates.BlockTemplates.First(x => x.Id == r.L("BlockTemplateId")))
					{
						Position = position(r)
					}), t.Id))
					t.Blocks.Add(block);
				foreach (var module in engine.Query(null, "SELECT * FROM Modules WHERE TransitId = @p0 ORDER BY Id", r =>
					{
						var cableId = r.NL("CableId");
						return r.Synced(new Module(templates.ModuleTemplates.First(x => x.Id == r.L("ModuleTemplateId")))
						{
							Position = position(r),
							Type = (TypeModule)r.I("Type"),
							RoundingCorners = r.I("RoundingCorners"),
							Cable = cableId.HasValue ? t.Project.FindCableById(cableId.Value) : null
						});
					}, t.Id))
					t.Modules.Add(module);
			}
		}
	}
}
