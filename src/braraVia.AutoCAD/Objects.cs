/*
 * Static helpers for AutoCAD database objects: handle lookup, owner and layout queries, erasing,
 * bounding boxes, curve geometry, point extraction, reflective intersection, move, rotate,
 * transparency and visibility. Most methods that take an ObjectId open their own transaction
 * through TransactionHelper.Run or RunIn, then hand off to an overload that takes a Transaction
 * and an Entity. Callers already inside a transaction can use those overloads directly. The two
 * IntersectWith MethodInfo fields are resolved once, when the class is first used, and every
 * IntersectWith wrapper shares them. Several methods catch AutoCAD exceptions themselves, so a
 * failed edit gives a false result or no change rather than an exception.
 */
using Autodesk.AutoCAD.ApplicationServices;
using braraVia.SelraTix;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace braraVia.AutoCAD
{
	public static class Objects
	{
		/// <summary>
		/// Finds the public IntersectWith(Entity, Intersect, Point3dCollection, x, x) overload by
		/// reflection. The last two parameters are long when IntPtr.Size is 8 (a 64-bit process)
		/// and int otherwise. GetMethod returns null when no overload has that exact signature.
		/// </summary>
		private static MethodInfo intersectWith1()
		{
			Type[] types = null;
			if (IntPtr.Size > 4)
				types = new Type[] { typeof(Entity), typeof(Intersect), typeof(Point3dCollection), typeof(long), typeof(long) };
			else
				types = new Type[] { typeof(Entity), typeof(Intersect), typeof(Point3dCollection), typeof(int), typeof(int) };
			return typeof(Entity).GetMethod("IntersectWith", BindingFlags.Instance | BindingFlags.Public, null, types, null);
		}

		/// <summary>
		/// Does the same lookup as intersectWith1 for the overload that also takes a Plane after
		/// the Intersect argument.
		/// </summary>
		private static MethodInfo intersectWith2()
		{
			Type[] types = null;
			if (IntPtr.Size > 4)
				types = new Type[] { typeof(Entity), typeof(Intersect), typeof(Plane), typeof(Point3dCollection), typeof(long), typeof(long) };
			else
				types = new Type[] { typeof(Entity), typeof(Intersect), typeof(Plane), typeof(Point3dCollection), typeof(int), typeof(int) };
			return typeof(Entity).GetMethod("IntersectWith", BindingFlags.Instance | BindingFlags.Public, null, types, null);
		}

		/// <summary>
		/// Static initialisers run once per type, so the reflection lookup is not repeated on each
		/// call.
		/// </summary>
		private static MethodInfo intersectWithMethod1 = intersectWith1();

		private static MethodInfo intersectWithMethod2 = intersectWith2();

		/// <summary>
		/// Opens the entity in a transaction from TransactionHelper.Run and delegates to the
		/// Transaction overload; "Model" is the default result.
		/// </summary>
		public static string DrawnOnLayout(ObjectId oObj)
		{
			string strLayout = "Model";
			TransactionHelper.Run(delegate (Transaction _tr)
			{
				Entity oEnt = _tr.GetObject(oObj, OpenMode.ForRead) as Entity;
				strLayout = DrawnOnLayout(_tr, oEnt);
				});
			return strLayout;
		}

		/// <summary>
		/// Reads the owning block table record; only a record with a non-null LayoutId yields a
		/// layout name. An entity inside a block definition, or owned by something that is not a
		/// BlockTableRecord, reports "Model".
		/// </summary>
		public static string DrawnOnLayout(Transaction _tr, Entity oEnt)
		{
			string strLayout = "Model";
			BlockTableRecord oBTR = _tr.GetObject(oEnt.OwnerId, OpenMode.ForRead) as BlockTableRecord;
			if (oBTR != null)
			{
				Layout oLayout = oBTR.LayoutId.IsNull ? null : _tr.GetObject(oBTR.LayoutId, OpenMode.ForRead) as Layout;
				if (oLayout != null)
				{
					strLayout = oLayout.LayoutName;
					oLayout.Dispose();
				}
				oBTR.Dispose();
			}
			return strLayout;
		}

		public static ResultBuffer EntGet(DBObject oObj)
		{
			return EntGet(oObj.ObjectId);
		}

		/// <summary>
		/// Returns the DXF-style data list that Autodesk.AutoCAD.Internal.Utils.EntGet builds for
		/// the object.
		/// </summary>
		public static ResultBuffer EntGet(ObjectId nObj)
		{
			ResultBuffer oData = new ResultBuffer();
			oData = Autodesk.AutoCAD.Internal.Utils.EntGet(nObj);
			return oData;
		}

		/// <summary>
		/// Runs in a transaction on the object's own database, not on the current document's.
		/// </summary>
		public static bool Erase(ObjectId oObj)
		{
			bool isSuc = false;
			TransactionHelper.RunIn(oObj.Database, delegate (Transaction _tr)
			{
				isSuc = Erase(_tr, oObj);
			});
			return isSuc;
		}

		/// <summary>
		/// Non-entities open as null and return false without being touched.
		/// </summary>
		public static bool Erase(Transaction _tr, ObjectId oObj)
		{
			Entity oEnt = _tr.GetObject(oObj, OpenMode.ForWrite) as Entity;
			if (oEnt != null)
			{
				bool b2 = Erase(_tr, oEnt);
				oEnt.Dispose();
				return b2;
			}
			return false;
		}

		/// <summary>
		/// Unlocks the entity's layer, upgrades to write if needed, erases, and then restores both
		/// states in finally. When Layer.UnLock returns true the layer is locked again, and the
		/// entity is downgraded only if this method upgraded it. That way the caller gets the
		/// object back in the open mode it had. Any exception from the erase is swallowed and gives
		/// false.
		/// </summary>
		public static bool Erase(Transaction _tr, Entity oEnt)
		{
			bool isSuc = false;
			ObjectId idLyr = oEnt.LayerId;
			bool isLocked = Layer.UnLock(idLyr);
			bool doUpgrade = !oEnt.IsWriteEnabled;
			try
			{
				if (doUpgrade)
					oEnt.UpgradeOpen();
				oEnt.Erase();
				isSuc = true;
			}
			catch
			{
			}
			finally
			{
				if (doUpgrade && oEnt.IsWriteEnabled)
					oEnt.DowngradeOpen();
				if (isLocked)
				{
					LayerTableRecord oLyr = (LayerTableRecord)_tr.GetObject(idLyr, OpenMode.ForWrite);
					oLyr.IsLocked = true;
					oLyr.Dispose();
				}
			}
			return isSuc;
		}

		/// <summary>
		/// IsEffectivelyErased also covers objects whose owner chain has been erased, not just
		/// objects erased themselves.
		/// </summary>
		public static bool Erased(this ObjectId nObj)
		{
			return nObj.IsErased || nObj.IsEffectivelyErased;
		}

		/// <summary>
		/// Compares the runtime class's DXF name, so subclasses with another DXF name do not count.
		/// </summary>
		public static bool IsDictionary(this ObjectId nObj)
		{
			return nObj.ObjectClass.DxfName == "DICTIONARY";
		}

		/// <summary>
		/// Resolves against Docs.CurrentDb; use the Database overload for other drawings.
		/// </summary>
		public static ObjectId ToObjectId(this long objid)
		{
			return ToObjectId(objid, Docs.CurrentDb);
		}

		/// <summary>
		/// Returns ObjectId.Null when the handle is unknown in oDb or the object is erased.
		/// </summary>
		public static ObjectId ToObjectId(this long objid, Database oDb)
		{
			Handle hin = new Handle(objid);
			if (oDb.TryGetObjectId(hin, out var oId) && !oId.Erased())
				return oId;
			return ObjectId.Null;
		}

		public static ObjectId ToObjectId(this string strHandle)
		{
			return ToObjectId(strHandle, Docs.CurrentDb);
		}

		/// <summary>
		/// The text is parsed as hexadecimal, so "2A" becomes handle 42. Text that is not
		/// hexadecimal makes Convert.ToInt64 throw a FormatException.
		/// </summary>
		public static ObjectId ToObjectId(this string strHandle, Database oDb)
		{
			long lHandle = Convert.ToInt64(strHandle, 16);
			Handle hin = new Handle(lHandle);
			if (oDb.TryGetObjectId(hin, out var oId) && !oId.Erased())
				return oId;
			return ObjectId.Null;
		}

		/// <summary>
		/// Splits on single spaces, so "1F  2A" gives "1F", "" and "2A". Empty entries are skipped,
		/// and unknown or erased handles are left out of the result. Lookup uses the current
		/// database.
		/// </summary>
		public static ObjectIdCollection ToObjectIdCollection(this string HandleList)
		{
			string[] HandleArray = HandleList.Trim().Split(' ');
			ObjectIdCollection oIdCol = new ObjectIdCollection();
			ObjectId oId;
			if (HandleArray != null && HandleArray.Length > 0)
			{
				foreach (var s in HandleArray)
					if (s != "" && !(oId = s.ToObjectId()).IsNull && !oId.Erased())
						oIdCol.Add(oId);
			}
			return oIdCol;
		}

		/// <summary>
		/// Returns the entity's GeometricExtents in world coordinates, read inside a
		/// TransactionHelper.Run transaction.
		/// </summary>
		public static Extents3d GetBoundingBox(ObjectId oObj)
		{
			Extents3d oExtents = default(Extents3d);
			TransactionHelper.Run(delegate (Transaction _tr)
			{
				Entity oEnt = _tr.GetObject(oObj, OpenMode.ForRead) as Entity;
				oExtents = oEnt.GeometricExtents;
				oEnt.Dispose();
			});
			return oExtents;
		}

		/// <summary>
		/// Builds the union box axis by axis from each entity's extents. Boxes (0,0,0)-(1,1,0) and
		/// (2,-1,0)-(3,0,0) give (0,-1,0)-(3,1,0). The array needs at least one id, since LINQ Min
		/// and Max throw on an empty list.
		/// </summary>
		public static Extents3d GetBoundingBox(ObjectId[] arrObjects)
		{
			Extents3d oExtents = default(Extents3d);
			TransactionHelper.Run(delegate (Transaction _tr)
			{
				List<Extents3d> lstExtents = new List<Extents3d>();
				foreach (ObjectId nObj in arrObjects)
				{
					lstExtents.Add(GetBoundingBox(_tr, nObj));
				}
				Point3d oMIN = new Point3d(lstExtents.Min((Extents3d oExt) => oExt.MinPoint.X), lstExtents.Min((Extents3d oExt) => oExt.MinPoint.Y), lstExtents.Min((Extents3d oExt) => oExt.MinPoint.Z));
				Point3d oMAX = new Point3d(lstExtents.Max((Extents3d oExt) => oExt.MaxPoint.X), lstExtents.Max((Extents3d oExt) => oExt.MaxPoint.Y), lstExtents.Max((Extents3d oExt) => oExt.MaxPoint.Z));
				oExtents = new Extents3d(oMIN, oMAX);
			});
			return oExtents;
		}

		/// <summary>
		/// Reads one entity's extents inside the caller's transaction, so the array overload needs
		/// only a single transaction.
		/// </summary>
		private static Extents3d GetBoundingBox(Transaction _tr, ObjectId nObj)
		{
			Extents3d oExtents;
			using (Entity oObj = _tr.GetObject(nObj, OpenMode.ForRead) as Entity)
			{
				oExtents = oObj.GeometricExtents;
				oObj.Dispose();
			}
			return oExtents;
		}

		public static Point3d GetCenter(this Entity ent)
		{
			Curve curve = ent as Curve;
			// An open curve's centre is taken as the point at half its length, which is its
			// midpoint; closed curves and other entities use the middle of their extents.
			if (ent is Curve && !curve.Closed)
				return curve.GetPointAtDist(curve.GetDistanceAtParameter(curve.EndParam) / 2.0);
			return Points.Center3d(ent.GeometricExtents);
		}

		/// <summary>
		/// For a curve, the distance at EndParam is its full length; any other entity gives 0.
		/// </summary>
		public static double GetLength(this Entity ent)
		{
			if (ent is Curve)
			{
				Curve c = (Curve)ent;
				return c.GetDistanceAtParameter(c.EndParam);
			}
			else
				return 0;
		}

		/// <summary>
		/// Was ist der nächste Punkt dieses Objektes zu einem gegebenen Punkt?
		/// </summary>
		/// <param name="obj">Ein Objekt</param>
		/// <param name="p">Ein Bezugspunkt (Ein Referenz- oder zielpunkt)</param>
		/// <param name="useCenter">Ist true, wenn Punkt bevorzugt genommen wird, der am nächsten zum Schwerpunkt ist.</param>
		public static Point3d GetNearestPoint(this Entity obj, Point3d p, bool useCenter = false)
		{
			// Bounds.Value throws for entities without bounds, even when the entity is a curve.
			// For a curve the result is the closest point on the curve itself (extend is false);
			// other entities give the centre of their bounds.
			Point3d cen = Points.Center3d(obj.Bounds.Value);

			if (obj is Curve)
			{
				Curve c = (Curve)obj;
				Point3d p2 = c.GetClosestPointTo(p, false);
				if (useCenter && p.DistanceTo(p2) < p.DistanceTo(cen))
					return p2;
				return p2;
			}
			else
				return cen;
		}

		/// <summary>
		/// Uses an open-close transaction on the object's database. It returns ObjectId.Null for a
		/// null input and for an owner that is erased or effectively erased.
		/// </summary>
		public static ObjectId GetOwner(this ObjectId objid)
		{
			ObjectId oid = ObjectId.Null;
			if (objid != ObjectId.Null)
			{
				using (Transaction tr = objid.Database.TransactionManager.StartOpenCloseTransaction())
				{
					DBObject obj = tr.GetObject(objid, OpenMode.ForRead);
					oid = obj.OwnerId;
				}
			}
			if (oid == ObjectId.Null || oid.IsErased || oid.IsEffectivelyErased)
				return ObjectId.Null;
			return oid;

		}

		/// <summary>
		/// Holt alle für die Extraktion relevanten Punkte aus der Datenbank
		/// </summary>
		public static Point3dCollection GetPoints(this ObjectId nObj)
		{
			// The collection stays empty when the id is not an entity.
			Point3dCollection coll = new Point3dCollection();
			TransactionHelper.RunIn(nObj.Database, delegate (Transaction trans)
			{
				Entity ent = trans.GetObject(nObj, OpenMode.ForRead) as Entity;
				if (ent != null)
					coll = GetPoints(ent, trans);
			});
			return coll;
		}

		/// <summary>
		/// Curves give the vertices from PlineSegmentCollection.GetVertices, using the
		/// AngleOfArcSegments value. Text gives its insertion point, or its alignment point when
		/// the alignment is not the default. Block references give their position, and DBPoints
		/// give their position. Any other type gives an empty collection.
		/// </summary>
		public static Point3dCollection GetPoints(this Entity oEnt, Transaction trans)
		{
			Point3dCollection oCollPtLst = new Point3dCollection();
			if (oEnt is Curve)
			{
				PlineSegmentCollection polyCollection = new PlineSegmentCollection((Curve)oEnt);
				oCollPtLst = polyCollection.GetVertices(CleanupSettings.FromDwg.AngleOfArcSegments);
			}
			else if (oEnt is DBText)
			{
				double d;
				DBText txt = (DBText)oEnt;
				Point3d pt = txt.IsDefaultAlignment ? txt.Position : txt.AlignmentPoint;
				// Text that parses as an invariant-culture number replaces Z, so "12.5" gives Z =
				// 12.5. Other text keeps the original Z.
				if (Double.TryParse(txt.TextString, NumberStyles.Number, CultureInfo.InvariantCulture, out d))
					pt = new Point3d(pt.X, pt.Y, d);
				oCollPtLst.Add(pt);
			}
			else if (oEnt is BlockReference)
			{
				double d = 0;
				BlockReference blk = (BlockReference)oEnt;
				Point3d pt = blk.Position;
				try
				{
					// Only the first attribute is read for the Z value. Any exception while
					// reading it leaves the block position unchanged.
					if (blk.AttributeCollection != null && blk.AttributeCollection.Count > 0)
					{
						AttributeReference att = trans.GetObject(blk.AttributeCollection[0], OpenMode.ForRead) as AttributeReference;
						if (Double.TryParse(att.TextString, NumberStyles.Number, CultureInfo.InvariantCulture, out d))
							pt = new Point3d(pt.X, pt.Y, d);
					}
				}
				catch { }
				oCollPtLst.Add(pt);
			}
			else if (oEnt is DBPoint)
				oCollPtLst.Add(((DBPoint)oEnt).Position);
			return oCollPtLst;
		}

		/// <summary>
		/// The boxed zeros must match the integer type chosen in intersectWith1 for the current
		/// pointer size. The method returns a new collection holding only the intersections found.
		/// </summary>
		public static Point3dCollection IntersectWith(Entity entity, Entity other, Intersect intersectType)
		{
			Point3dCollection points = new Point3dCollection();
			object[] objArray = null;
			if (IntPtr.Size > 4)
				objArray = new object[] { other, intersectType, points, 0L, 0L };
			else
				objArray = new object[] { other, intersectType, points, 0, 0 };
			intersectWithMethod1.Invoke(entity, objArray);
			return points;
		}

		/// <summary>
		/// Appends to the caller's collection and returns how many points were added. With 3 points
		/// already in the collection and 2 intersections found, it returns 2.
		/// </summary>
		public static int IntersectWith(Entity entity, Entity other, Intersect intersectType, Point3dCollection points)
		{
			int index = points.Count;
			object[] objArray = null;
			if (IntPtr.Size > 4)
				objArray = new object[] { other, intersectType, points, 0L, 0L };
			else
				objArray = new object[] { other, intersectType, points, 0, 0 };
			intersectWithMethod1.Invoke(entity, objArray);
			return points.Count - index;
		}

		/// <summary>
		/// Same as the previous overload, but invokes the Plane overload resolved by
		/// intersectWith2.
		/// </summary>
		public static int IntersectWith(Entity entity, Entity other, Intersect intersectType, Plane plane, Point3dCollection points)
		{
			int index = points.Count;
			object[] objArray = null;
			if (IntPtr.Size > 4)
				objArray = new object[] { other, intersectType, plane, points, 0L, 0L };
			else
				objArray = new object[] { other, intersectType, plane, points, 0, 0 };
			intersectWithMethod2.Invoke(entity, objArray);
			return points.Count - index;
		}

		/// <summary>
		/// The displacement is the vector from ptFrom to ptTo, so (1,1,0) to (4,5,0) moves by
		/// (3,4,0). An entity opened for read is upgraded and left open for write. AutoCAD
		/// exceptions are caught and ignored.
		/// </summary>
		public static void Move(Entity oEnt, Point3d ptFrom, Point3d ptTo)
		{
			Matrix3d manip = Matrix3d.Displacement(ptFrom.GetVectorTo(ptTo));
			try
			{
				if (!oEnt.IsWriteEnabled)
					oEnt.UpgradeOpen();
				oEnt.TransformBy(manip);
			}
			catch (Autodesk.AutoCAD.Runtime.Exception ex)
			{
				string msg = ex.Message;
			}
		}

		/// <summary>
		/// Opens for write inside TransactionHelper.Run; a failed TransformBy leaves the entity
		/// unchanged and is not reported.
		/// </summary>
		public static void Move(ObjectId oObject, Point3d ptFrom, Point3d ptTo)
		{
			TransactionHelper.Run(delegate (Transaction _tr)
			{
				Matrix3d manip = Matrix3d.Displacement(ptFrom.GetVectorTo(ptTo));
				using (Entity oEnt = (Entity)_tr.GetObject(oObject, OpenMode.ForWrite))
				{
					try
					{
						oEnt.TransformBy(manip);
					}
					catch (Autodesk.AutoCAD.Runtime.Exception ex)
					{
						string msg = ex.Message;
					}
				}
			});
		}

		/// <summary>
		/// Builds the matrix once and moves every id in one transaction. An AutoCAD error on one
		/// entity does not stop the others. Each id must be an entity, because the cast is outside
		/// the try.
		/// </summary>
		public static void Move(ObjectIdCollection oObjects, Point3d ptFrom, Point3d ptTo)
		{
			TransactionHelper.Run(delegate (Transaction _tr)
			{
				Matrix3d manip = Matrix3d.Displacement(ptFrom.GetVectorTo(ptTo));
				foreach (ObjectId nObj in oObjects)
				{
					using (Entity oEnt = (Entity)_tr.GetObject(nObj, OpenMode.ForWrite))
					{
						try
						{
							oEnt.TransformBy(manip);
						}
						catch (Autodesk.AutoCAD.Runtime.Exception ex)
						{
							string msg = ex.Message;
						}
					}
				}
			});
		}

		/// <summary>
		/// Array form of the collection overload, with the same single transaction and the same
		/// per-entity error handling.
		/// </summary>
		public static void Move(ObjectId[] oObjects, Point3d ptFrom, Point3d ptTo)
		{
			TransactionHelper.Run(delegate (Transaction _tr)
			{
				Matrix3d manip = Matrix3d.Displacement(ptFrom.GetVectorTo(ptTo));
				foreach (ObjectId nObj in oObjects)
				{
					using (Entity oEnt = (Entity)_tr.GetObject(nObj, OpenMode.ForWrite))
					{
						try
						{
							oEnt.TransformBy(manip);
						}
						catch (Autodesk.AutoCAD.Runtime.Exception ex)
						{
							string msg = ex.Message;
						}
					}
				}
			});
		}

		/// <summary>
		/// Returns null when either argument is null; otherwise returns the owner opened for read
		/// in the caller's transaction.
		/// </summary>
		public static DBObject Owner(DBObject oObj, Transaction _tr)
		{
			if (oObj != null && _tr != null)
				return _tr.GetObject(oObj.OwnerId, OpenMode.ForRead);
			else
				return null;
		}

		/// <summary>
		/// Unlike GetOwner, this returns the owner id even when that owner is erased, and it uses
		/// TransactionHelper.Run.
		/// </summary>
		public static ObjectId Owner(ObjectId nObj)
		{
			ObjectId nOwnerId = ObjectId.Null;
			TransactionHelper.Run(delegate (Transaction _tr)
			{
				using (DBObject oObj = _tr.GetObject(nObj, OpenMode.ForRead))
				{
					nOwnerId = oObj.OwnerId;
					oObj.Dispose();
				}
			});
			return nOwnerId;
		}

		/// <summary>
		/// Rotates by nAngle radians about the axis Angle.WCS.Normal through ptBase. An entity
		/// opened for read is upgraded and left open for write, and AutoCAD exceptions are ignored.
		/// </summary>
		public static void Rotate(Entity oEnt, Point3d ptBase, double nAngle)
		{
			Matrix3d manip = Matrix3d.Rotation(nAngle, Angle.WCS.Normal, ptBase);
			try
			{
				if (!oEnt.IsWriteEnabled)
					oEnt.UpgradeOpen();
				oEnt.TransformBy(manip);
			}
			catch (Autodesk.AutoCAD.Runtime.Exception ex)
			{
				string msg = ex.Message;
			}
		}

		/// <summary>
		/// Opens for write in its own transaction; a failed TransformBy is ignored.
		/// </summary>
		public static void Rotate(ObjectId oObject, Point3d ptBase, double nAngle)
		{
			TransactionHelper.Run(delegate (Transaction _tr)
			{
				Matrix3d manip = Matrix3d.Rotation(nAngle, Angle.WCS.Normal, ptBase);
				using (Entity oEnt = (Entity)_tr.GetObject(oObject, OpenMode.ForWrite))
				{
					try
					{
						oEnt.TransformBy(manip);
					}
					catch (Autodesk.AutoCAD.Runtime.Exception ex)
					{
						string msg = ex.Message;
					}
				}
			});
		}

		/// <summary>
		/// One transaction and one matrix for all ids. Per-entity AutoCAD errors are skipped, but a
		/// non-entity id fails the cast.
		/// </summary>
		public static void Rotate(ObjectIdCollection oObjects, Point3d ptBase, double nAngle)
		{
			TransactionHelper.Run(delegate (Transaction _tr)
			{
				Matrix3d manip = Matrix3d.Rotation(nAngle, Angle.WCS.Normal, ptBase);
				foreach (ObjectId nObj in oObjects)
				{
					using (Entity oEnt = (Entity)_tr.GetObject(nObj, OpenMode.ForWrite))
					{
						try
						{
							oEnt.TransformBy(manip);
						}
						catch (Autodesk.AutoCAD.Runtime.Exception ex)
						{
							string msg = ex.Message;
						}
					}
				}
			});
		}

		/// <summary>
		/// Array form of the collection overload, with the same behaviour.
		/// </summary>
		public static void Rotate(ObjectId[] oObjects, Point3d ptBase, double nAngle)
		{
			TransactionHelper.Run(delegate (Transaction _tr)
			{
				Matrix3d manip = Matrix3d.Rotation(nAngle, Angle.WCS.Normal, ptBase);
				foreach (ObjectId nObj in oObjects)
				{
					using (Entity oEnt = (Entity)_tr.GetObject(nObj, OpenMode.ForWrite))
					{
						try
						{
							oEnt.TransformBy(manip);
						}
						catch (Autodesk.AutoCAD.Runtime.Exception ex)
						{
							string msg = ex.Message;
						}
					}
				}
			});
		}

		/// <summary>
		/// Converts a transparency percentage to alpha: 0% gives 255 (opaque), 100% gives 0, and
		/// 40% gives 255 × 60 / 100 = 153. Values outside 0 to 100 make Convert.ToByte throw an
		/// OverflowException; for example, 101 gives -2.
		/// </summary>
		public static Transparency TransparencyFromPercentage(int nVal)
		{
			byte nAlpha = System.Convert.ToByte(Math.Truncate(255.0 * (100.0 - nVal) / 100.0));
			return new Transparency(nAlpha);
		}

		/// <summary>
		/// A call with only an id binds here rather than to the setter, because C# prefers the
		/// overload that needs no default arguments.
		/// </summary>
		public static bool Visible(ObjectId oObj)
		{
			bool isVis = true;
			TransactionHelper.Run(delegate (Transaction _tr)
			{
				using (Entity oEnt = _tr.GetObject(oObj, OpenMode.ForRead) as Entity)
				{
					isVis = oEnt.Visible;
					oEnt.Dispose();
				}
			});
			return isVis;
		}

		/// <summary>
		/// Writes only when the visibility differs. The layer is unlocked first so the entity can
		/// be upgraded, and unlike Erase it is not locked again afterwards. The method always
		/// returns true.
		/// </summary>
		public static bool Visible(ObjectId oObj, bool isVis = true)
		{
			TransactionHelper.Run(delegate (Transaction _tr)
			{
				using (Entity oEnt = _tr.GetObject(oObj, OpenMode.ForRead) as Entity)
				{
					if (oEnt.Visible != isVis)
					{
						Layer.UnLock(oEnt.LayerId);
						oEnt.UpgradeOpen();
						oEnt.Visible = isVis;
						oEnt.Dispose();
					}
				}
			});
			return true;
		}
	}
}
