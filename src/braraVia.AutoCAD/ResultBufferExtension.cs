using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using braraVia.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace braraVia.AutoCAD
{
	/// <summary>
	/// Statische Erweiterungsklasse zum Instanziieren von ResultBuffers.
	/// </summary>
	public static class ResultBufferExtension
	{
		/// <summary>
		/// Instanziiert einen ResultBuffer aus einer typisierten Enumeration.
		/// </summary>
		/// <typeparam name="T">Typ der Parameter-Elemente.</typeparam>
		/// <param name="lstVals">Enumeration von Objekten, die in den ResultBuffer geschrieben werden sollen.</param>
		/// <returns>ResultBuffer mit den Enumerationen des übergebenen Typs.</returns>
		public static ResultBuffer CreateResultBuffer<T>(this IEnumerable<T> lstVals)
		{
			// A dictionary is written as key/value pairs without the list brackets the other
			// branch adds.
			if(lstVals is IDictionary)
			{
				TypedValueCollection tv=new TypedValueCollection((IDictionary)lstVals);
				return (ResultBuffer)tv;
			}
			else
				if(lstVals!=null&&lstVals.Count()>0)
				{
					TypedValueCollection tv=new TypedValueCollection();
					// The values are wrapped in a begin/end pair so the scripting side receives a
					// single list, e.g. (1 2 3), rather than loose atoms.
					tv.AddListBegin();
					foreach(T val in lstVals)
						tv.Add(val.ToTypedValue());

					tv.AddListEnd();
					return (ResultBuffer)tv;
				}
			return null;
		}
		/// <summary>
		/// Instanziiert einen ResultBuffer aus einer Sammlung von Objekt-IDs.
		/// </summary>
		/// <param name="lstObjects">Enumeration von Objekt-IDs.</param>
		/// <returns><c>ResulBuffer</c> oder null.</returns>
		public static ResultBuffer CreateResultBuffer(this ObjectIdCollection lstObjects)
		{
			if(lstObjects!=null&&lstObjects.Count>0)
			{
				TypedValueCollection tv=new TypedValueCollection();
				tv.AddListBegin();
				foreach(var lstObject in lstObjects)
					tv.Add(lstObject.ToTypedValue());

				tv.AddListEnd();
				return (ResultBuffer)tv;
			}
			return null;
		}
		/// <summary>
		/// Instanziiert einen ResultBuffer aus einer Enumeration von IDictionaries (z.B. ein DBF, eine Datenbanktabelle).
		/// </summary>
		/// <param name="lstRecords">Enumeration von IDictionaries.</param>
		/// <returns>ResultBuffer mit Enumerationen von IDictionaries.</returns>
		public static ResultBuffer CreateResultBuffer(this IEnumerable<IDictionary> lstRecords)
		{
			if(lstRecords!=null&&lstRecords.Count()>0)
			{
				TypedValueCollection tv=new TypedValueCollection();
				tv.AddListBegin();
				foreach(var dct in lstRecords)
					tv.AddList(dct);

				tv.AddListEnd();
				return (ResultBuffer)tv;
			}
			return null;
		}
		/// <summary>
		/// Instanziiert einen ResultBuffer aus einer DataTable.
		/// </summary>
		/// <param name="lstRecords">DataTable.</param>
		/// <returns>ResultBuffer.</returns>
		public static ResultBuffer CreateResultBuffer(this System.Data.DataTable lstRecords)
		{
			// Unlike the other overloads, an empty table still yields a buffer, and a null table
			// is handed on to AddRecords unchecked.
			TypedValueCollection coll=new TypedValueCollection();
			coll.AddRecords(lstRecords,false);
			return (ResultBuffer) coll;
		}
		/// <summary>
		/// Instanziiert einen ResultBuffer aus einer DataRecords-Instanz.
		/// </summary>
		/// <param name="lstRecords">DataRecords.</param>
		/// <returns>ResultBuffer.</returns>
		public static ResultBuffer CreateResultBuffer(this DataRecords lstRecords)
		{
			if(lstRecords!=null&&lstRecords.Count>0)
			{
				TypedValueCollection coll=new TypedValueCollection();
				coll.AddRecords(lstRecords,false);
				return (ResultBuffer)coll;
			}
			return null;
		}
		/// <summary>
		/// Instanziiert einen ResultBuffer aus einer DataRecord-Instanz.
		/// </summary>
		/// <param name="lstRecord">DataRecord.</param>
		/// <returns>ResultBuffer.</returns>
		public static ResultBuffer CreateResultBuffer(this DataRecord lstRecord)
		{
			if(lstRecord!=null&&lstRecord.Count>0)
			{
				TypedValueCollection coll=new TypedValueCollection();
				coll.AddRecord(lstRecord);
				return (ResultBuffer)coll;
			}
			return null;
		}

		#region Interpretation von Result-Buffers

		/// <summary>
		/// Interpretiert einen ResultBuffer als Stringdefinition.
		/// </summary>
		/// <param name="rb">ResultBuffer.</param>
		/// <returns>Ausdruck, der den ResultBuffer beschreibt; string.Empty, falls der ResultBuffer null ist.</returns>
		public static string AsString(this ResultBuffer rb)
		{
			return rb==null?string.Empty:rb.ToString();
		}
		/// <summary>
		/// Prüft, ob im ResultBuffer eine Liste beginnt.
		/// </summary>
		/// <param name="rb">ResultBuffer.</param>
		/// <returns>true, wenn eine Liste gefunden wurde; false sonst.</returns>
		public static bool ContainsList(this ResultBuffer rb)
		{
			// True as soon as any list begin marker occurs, not only at the start of the buffer.
			return rb!=null&&rb.AsArray().ContainsType(LispDataType.ListBegin);
		}
		/// <summary>
		/// Prüft, ob im ResultBuffer ein Enumerationswert eines bestimmten Typs steht.
		/// </summary>
		/// <param name="rb">ResultBuffer.</param>
		/// <param name="nType">Typ der Enumeration.</param>
		/// <returns>true, falls der Typ in der Buffer-Auflistung vorhanden ist; false sonst.</returns>
		public static bool ContainsType(this ResultBuffer rb,LispDataType nType)
		{
			return rb!=null&&rb.AsArray().ContainsType(nType);
		}
		/// <summary>
		/// Gibt die Anzahl Elemente im ResultBuffer zurück.
		/// </summary>
		/// <param name="rb">ResultBuffer.</param>
		/// <returns>Anzahl Elemente.</returns>
		public static int Count(this ResultBuffer rb)
		{
			if(rb==null)
				return 0;
			TypedValue[] tvs=rb.AsArray();
			// Counts raw typed values, so list begin and end markers are included in the number.
			return tvs.GetLength(0);
		}
		/// <summary>
		/// Interpretiert die Werte einer Resultant-Buffer-Instanz und gibt diese als Objekt-Liste zurück.
		/// </summary>
		/// <typeparam name="T">Typ der aufzufüllenden Parameter.</typeparam>
		/// <param name="rb">ResultBuffer</param>
		/// <param name="nType">Typ der Buffer-Objekte.</param>
		/// <param name="nStart">Position in der Buffer-Liste, an der die Interpretation beginnt.</param>
		/// <returns>Typisierte Wertliste; null, falls rb null ist.</returns>
		public static T[] GetValues<T>(this ResultBuffer rb,LispDataType nType,int nStart=0)
		{
			return rb==null?null:rb.AsArray().GetValues<T>(nType,nStart);
		}
		/// <summary>
		/// Interpretiert die Werte einer Resultant-Buffer-Instanz als assoziative Liste (LispDataType.Int16+,LispDataType.Text).
		/// </summary>
		/// <param name="rb">ResultBuffer.</param>
		/// <param name="nPos">Position im Buffer, an der die assoziative Liste beginnt.</param>
		/// <returns>Hashtable der Buffer-Values; null, falls rb null ist.</returns>
		public static Hashtable GetAssociatedList(this ResultBuffer rb,int nPos=0)
		{
			return rb==null?null:rb.AsArray().GetAssociatedList(nPos);
		}
		/// <summary>
		/// Interpretiert die Werte einer Resultant-Buffer-Instanz als Enumeration von assoziativen Listen (LispDataType.Int16+,LispDataType.Text).
		/// </summary>
		/// <param name="rb">ResultBuffer.</param>
		/// <param name="nPos">Position im Buffer, an der die erste der assoziativen Listen beginnt.</param>
		/// <returns>Hashtable-Enumeration der Buffer-Values; null, falls rb null ist.</returns>
		public static List<Hashtable> GetAssociatedLists(this ResultBuffer rb,int nPos=0)
		{
			return rb==null?null:rb.AsArray().GetAssociatedLists(nPos);
		}
		/// <summary>
		/// Interpretiert die Werte einer Resultant-Buffer-Instanz als Fließkomma-Werte.
		/// </summary>
		/// <param name="rb">ResultBuffer.</param>
		/// <param name="nStart">Position im Buffer, an der die Interpretation beginnt.</param>
		/// <returns>Fließkomma-Werte des Buffers; null, falls rb null ist.</returns>
		public static double[] GetDoubles(this ResultBuffer rb,int nStart=0)
		{
			return rb==null?null:rb.AsArray().GetDoubles(nStart);
		}
		/// <summary>
		/// Interpretiert die Werte einer Resultant-Buffer-Instanz als Objekt-IDs.
		/// </summary>
		/// <param name="rb">ResultBuffer</param>
		/// <param name="nStart">Position im Buffer, an der die Interpretation beginnt.</param>
		/// <returns>Objekt-ID-Werte des Buffers; null, falls rb null ist.</returns>
		public static ObjectId[] GetObjectIds(this ResultBuffer rb,int nStart=0)
		{
			return rb==null?null:rb.AsArray().GetObjectIds(nStart);
		}
		/// <summary>
		/// Interpretiert die Werte einer Resultant-Buffer-Instanz als 3D-Punktkoordinaten.
		/// </summary>
		/// <param name="rb">ResultBuffer</param>
		/// <param name="nStart">Position im Buffer, an der die Interpretation beginnt.</param>
		/// <returns>3D-Punkte des Buffers; null, falls rb null ist.</returns>
		public static Point3d[] GetPoints(this ResultBuffer rb,int nStart=0)
		{
			return rb==null?null:rb.AsArray().GetPoints(nStart);
		}
		/// <summary>
		/// Interpretiert die Werte einer Resultant-Buffer-Instanz als DataRecords (LispDataType.Int16+, LispDataType.Text).
		/// </summary>
		/// <param name="rb">ResultBuffer.</param>
		/// <param name="nPos">Position im Buffer, an der die DataRecords beginnen.</param>
		/// <returns>DataRecords des Buffers; null, falls rb null ist.</returns>
		public static DataRecords GetRecords(this ResultBuffer rb,int nPos=0)
		{
			if(rb!=null)
				return rb.AsArray().GetRecords(nPos);
			else
				return null;
		}
		/// <summary>
		/// Interpretiert die Werte einer Resultant-Buffer-Instanz als Stringliste.
		/// </summary>
		/// <param name="rb">ResultBuffer</param>
		/// <param name="nStart">Position im Buffer, an der die Interpretation beginnt.</param>
		/// <returns>Enumeration der Strings des Buffers; null, falls rb null ist.</returns>
		public static string[] GetStrings(this ResultBuffer rb,int nStart=0)
		{
			return rb==null?null:rb.AsArray().GetStrings(nStart);
		}
		/// <summary>
		/// Holt einen Wert aus dem ResultBuffer.
		/// </summary>
		/// <param name="rb">ResultBuffer</param>
		/// <param name="nPos">Position im ResultBuffer.</param>
		/// <param name="uType">Typ der Enumeration.</param>
		/// <returns>Wert oder null.</returns>
		public static object GetItemValue(this ResultBuffer rb,int nPos,LispDataType uType)
		{
			return rb==null?null:rb.AsArray().GetItemValue(nPos,uType);
		}
		#endregion
	}
}
