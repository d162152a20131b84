/*
 * A value type for a material mapping: name, source file, material id and two point lists. Named
 * constructors allocate the lists, while the default value exposed as Null leaves them null. It
 * can be built from a Material, a material ObjectId read in a transaction, or a face. GetImage
 * loads the source file as a bitmap.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;

namespace braraVia.AutoCAD
{
	public struct MappingInfo : IComparable<MappingInfo>
	{
		List<Point3d> coords;
		List<Point3d> mappingcoords;
		public IEnumerable<Point3d> Coordinates { get { return coords; } }
		public IEnumerable<Point3d> MappingCoordinates { get { return mappingcoords; } }
		public String Name { get; private set; }
		public String SourceFile { get; private set; }
		public ObjectId MaterialId { get; private set; }
		/// <summary>
		/// This is true only with null name, source file and lists, so values from named
		/// constructors are never empty.
		/// </summary>
		public Boolean IsEmpty { get { return this.Equals(MappingInfo.Null); } }

		/// <summary>
		/// Chaining to this() zeroes all fields first, so the auto-properties can be set in the
		/// body.
		/// </summary>
		public MappingInfo(string name, string file) : this()
		{
			coords = new List<Point3d>();
			mappingcoords = new List<Point3d>();
			this.Name = name;
			this.SourceFile = file;
		}
		public MappingInfo(string name, string file, ObjectId matid) : this(name, file)
		{
			this.MaterialId = matid;
		}
		public MappingInfo(string name, string file, IEnumerable<Point3d> pts, IEnumerable<Point3d> mpts) : this(name, file)
		{
			this.MaterialId = ObjectId.Null;
			this.coords.AddRange( pts);
			this.mappingcoords.AddRange(mpts);
		}
		public MappingInfo(string name, string file, ObjectId matid, IEnumerable<Point3d> pts, IEnumerable<Point3d> mpts) : this(name, file)
		{
			this.MaterialId = matid;
			this.coords.AddRange(pts);
			this.mappingcoords.AddRange(mpts);
		}
		public MappingInfo(Material oMat) : this(oMat.Name, string.Empty, oMat.ObjectId) { SourceFile = braraVia.AutoCAD.Materials.GetSourceFile(oMat); }
		public MappingInfo(ObjectId nMat) : this(String.Empty, String.Empty, nMat)
		{
			String strSource = String.Empty;
			String strName = String.Empty;
			// Results go into locals and are copied afterwards, because an anonymous method in a
			// struct cannot use this. An id missing from the material dictionary leaves Name and
			// SourceFile empty.
			braraVia.AutoCAD.TransactionHelper.Run(delegate(Transaction oTrans)
			{
				DBDictionary oMats = oTrans.GetObject(nMat.Database.MaterialDictionaryId, OpenMode.ForRead) as DBDictionary;
				if (oMats.Contains(nMat))
				{
					Material oM = oTrans.GetObject(nMat, OpenMode.ForRead) as Material;
					if (oM != null)
					{
						strSource = braraVia.AutoCAD.Materials.GetSourceFile(oM);
						strName = oM.Name;
					}
				}
			});
			this.Name = strName;
			this.SourceFile = strSource;
		}

		/// <summary>
		/// Orders by Name alone using culture-sensitive String.Compare, where a null name sorts
		/// first.
		/// </summary>
		public Int32 CompareTo(MappingInfo other)
		{
			return String.Compare(this.Name, other.Name);
		}

		/// <summary>
		/// MaterialId is not compared. The lists are compared with their own Equals, so values
		/// match only when they share the same list objects or both have none.
		/// </summary>
		public override Boolean Equals( Object obj)
		{
			if (obj is MappingInfo)
			{
				MappingInfo other = (MappingInfo)obj;
				if (System.Object.ReferenceEquals(this, obj))
					return true;

				if ((object)this == null || obj == null)
					return false; // only one is null, because we could not get here..

				return (this.Name == other.Name &&
						this.SourceFile == other.SourceFile &&
						((this.Coordinates == null && other.Coordinates == null) ||
						(this.Coordinates != null && other.Coordinates != null && this.Coordinates.Equals(other.Coordinates))) &&
						((this.MappingCoordinates == null && other.MappingCoordinates == null) ||
						(this.MappingCoordinates != null && other.MappingCoordinates != null && this.MappingCoordinates.Equals(other.MappingCoordinates))));
			}
			else
				return false;
		}
		public override Int32 GetHashCode() { return base.GetHashCode(); }

		public System.Drawing.Image GetImage()
		{
			String strSource = null;
			Bitmap oResult = null;

			// With no source, or one that FindFile does not resolve, the method returns a blank 50
			// by 50 bitmap instead of null.
			if (!String.IsNullOrEmpty(this.SourceFile))
				strSource = braraVia.AutoCAD.AcadApp.FindFile(this.SourceFile);

			if (String.IsNullOrEmpty(strSource))
				oResult = new Bitmap(50, 50);
			else
				oResult = new Bitmap(strSource);
			return oResult;
		}

		public static Boolean operator ==(MappingInfo a, MappingInfo b)
		{
			if (System.Object.ReferenceEquals(a, b))
			{
				return true;
			}
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}
			return a.Equals(b);
		}
		public static Boolean operator !=(MappingInfo a, MappingInfo b) { return !(a == b); }

		public static MappingInfo FromFace(Face oFace)
		{
			// A face without a material name yields Null.
			MappingInfo result = MappingInfo.Null;
			if (!String.IsNullOrEmpty(oFace.Material))
			{
				result = braraVia.AutoCAD.Faces.GetMappingInfo(oFace);
			}
			return result;
		}

		public static MappingInfo Null { get { return new MappingInfo(); } }
	}
}
