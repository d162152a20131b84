using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

using braraVia.Forms;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Die Materialien einer Zeichnung (Materialverzeichnis), deren diffuse Textur ein Bild ist.
	/// </summary>
	public static class Materials
	{
		/// <summary>
		/// Alle Materialien der Zeichnung (null: die aktuelle).
		/// </summary>
		public static IEnumerable<MappingInfo> GetMaterials(Database oDb)
		{
			List<MappingInfo> lstMaterials = new List<MappingInfo>();
			oDb = oDb ?? Docs.CurrentDb;
			if (oDb == null) return lstMaterials;
			using (Transaction oTr = oDb.TransactionManager.StartTransaction())
			{
				DBDictionary oDict = (DBDictionary)oTr.GetObject(oDb.MaterialDictionaryId, OpenMode.ForRead);
				foreach (DBDictionaryEntry oEntry in oDict)
					if (oTr.GetObject(oEntry.Value, OpenMode.ForRead) is Material oMat)
						lstMaterials.Add(new MappingInfo(oMat));
				oTr.Commit();
			}
			return lstMaterials;
		}
		/// <summary>
		/// Die Bilddatei der diffusen Textur, "" ohne Bild.
		/// </summary>
		public static string GetSourceFile(Material oMat) => (oMat?.Diffuse?.Map?.Texture as ImageFileTexture)?.SourceFileName ?? string.Empty;
		public static string GetSourceFile(ObjectId nMat)
		{
			if (nMat.IsNull) return string.Empty;
			using (Transaction oTr = nMat.Database.TransactionManager.StartTransaction())
				return GetSourceFile(oTr.GetObject(nMat, OpenMode.ForRead) as Material);
		}
		/// <summary>
		/// Legt in der aktuellen Zeichnung ein Material mit dem Bild als diffuser Textur an.
		/// </summary>
		/// <returns>Das Material oder ObjectId.Null, wenn es nicht angelegt werden konnte.</returns>
		public static ObjectId Create(string strName, ImageData oImage, Projection nProjection)
		{
			Database oDb = Docs.CurrentDb;
			if (oDb == null || string.IsNullOrEmpty(strName) || !File.Exists(oImage.File)) return ObjectId.Null;
			using (Docs.Lock(oDb))
			using (Transaction oTr = oDb.TransactionManager.StartTransaction())
			{
				DBDictionary oDict = (DBDictionary)oTr.GetObject(oDb.MaterialDictionaryId, OpenMode.ForWrite);
				if (oDict.Contains(strName)) return ObjectId.Null;
				Mapper oMapper = new Mapper(nProjection, Tiling.Tile, Tiling.Tile, AutoTransform.None, Matrix3d.Identity);
				Material oMat = new Material
				{
					Name = strName,
					Diffuse = new MaterialDiffuseComponent(new MaterialColor(), new MaterialMap(Source.File, new ImageFileTexture { SourceFileName = oImage.File }, 1.0, oMapper))
				};
				ObjectId nId = oDict.SetAt(strName, oMat);
				oTr.AddNewlyCreatedDBObject(oMat, true);
				oTr.Commit();
				return nId;
			}
		}
		/// <summary>
		/// Lässt ein Material der aktuellen Zeichnung wählen (oder ein neues aus einem Bild anlegen).
		/// </summary>
		/// <returns>Das gewählte Material oder MappingInfo.Null.</returns>
		public static MappingInfo SelectMaterial()
		{
			using (ScMaterialsDialog oDlg = new ScMaterialsDialog())
			{
				if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(oDlg) == DialogResult.OK && oDlg.SelectedItem is MappingInfo oInfo)
					return oInfo;
			}
			return MappingInfo.Null;
		}
	}

	/// <summary>
	/// Eine Bilddatei für eine Materialtextur.
	/// </summary>
	public class ImageData
	{
		public ImageData(string strFile) { File = strFile ?? string.Empty; }
		internal string File { get; }
		/// <summary>
		/// Der Dateiname ohne Verzeichnis.
		/// </summary>
		public string Filename => Path.GetFileName(File);
	}
}
