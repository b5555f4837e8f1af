using System.Linq;
using CS.BusinessLayer.Model;
using CS.BusinessLayer.ParamTables;

namespace CS.DataLayer
{
	public class DBTransitSerializer
	{
		readonly DbEngine engine;

		public DBTransitSerializer(DbEngine engine)
		{
			this.engine = engine;
		}

		/// <summary>
		/// A transit pasted from elsewhere takes this database's materials (by PK), assembly (by its
		/// sides) and cable marks (by name and veins); a mark the database lacks becomes a new one.
		/// </summary>
		public void SyncTransitWithGlobalData(Transit transit)
		{
			// The setters keep an equal object, so the fields are set, and the references cleared first.
			var materials = new DBMaterialSerializer(engine).GetMaterials();
			Material material(Material m) => m == null ? null : materials.FirstOrDefault(x => x.PK == m.PK);
			transit.frameMaterial = material(transit.frameMaterial);
			transit.rvoMaterial = material(transit.rvoMaterial);
			transit.blocksMaterial = material(transit.blocksMaterial);
			transit.anchorsMaterial = material(transit.anchorsMaterial);
			var assembly = transit.Assembly;
			transit.Assembly = null;
			if (assembly != null)
				transit.Assembly = new DBAssemblySerializer(engine).GetAssemblies().FirstOrDefault(x => x.FirstSide.Equals(assembly.FirstSide) && x.SecondSide.Equals(assembly.SecondSide));
			var marks = new DBMarkCableSerializer(engine).GetMarksCables();
			foreach (var cable in transit.Cables.Where(x => x.MarkCable != null && !x.MarkCable.IsEmpty))
			{
				var old = cable.MarkCable;
				var mark = marks.FirstOrDefault(x => x.Name == old.Name && x.Veins == old.Veins);
				cable.MarkCable = null;
				cable.MarkCable = mark ?? old;
				if (mark == null)
					old.UnPersist();
			}
		}
	}
}
