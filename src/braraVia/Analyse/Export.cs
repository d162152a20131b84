/*
 * Writes analysis results for the active drawing into SQLite files in the drawing's data
 * directory, one file each for the urban measurement, object summary and overlap reports. Each
 * writer deletes any existing target file, creates a fresh database, runs a CREATE TABLE statement
 * and inserts the records. The table statement is built from record keys for urban measurement and
 * read from an embedded resource for the other two. The summary report runs through a chain of
 * ReportSummaryDatabase overloads: ObjectIds become sorted ScCodes, codes become ScObj instances,
 * those become DataRecords, and the DataRecords overload writes the file. The writers return the
 * path on success and null when database creation fails or there is nothing to write.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using braraVia.ADO;
using braraVia.SelraTix;
using braraVia.Common;
using ObjectId = Autodesk.AutoCAD.DatabaseServices.ObjectId;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using braraVia.Resources;
using braraVia.AutoCAD;
using braraVia.Properties;
using Version = braraVia.Properties.Version;

namespace braraVia.Analyse
{
    public static class Export
    {
        #region Report Urban Measurement

        /// <summary>
        /// Returns the path to the table with the urban measurement for the active drawing 
        /// </summary>
        public static string UrbanMeasurementTablename
        {
            get
            {
                // The path is the drawing's data directory plus the drawing name without extension
                // and the suffix; for example, drawing Plan.dwg yields Plan_nutzwert.sqlite.
                return Path.Combine(Projects.GetDrawingDataDir(Docs.CurrentFile), Path.GetFileNameWithoutExtension(Docs.CurrentFile) + "_nutzwert.sqlite");
            }
        }

        /// <summary>
        /// lstData must hold at least one record, because the column names are read from lstData[0]
        /// alone; every later record is expected to use the same keys.
        /// </summary>
        public static string UrbanMeasurementDatabase(string strDestFile, DataRecords lstData)
        {
	        // A null or empty path falls back to the drawing-specific default name.
	        if (string.IsNullOrEmpty(strDestFile))
				strDestFile = UrbanMeasurementTablename;

			// Removing the old file means the table is always created from scratch instead of
			// colliding with an existing UrbanMeasurement table.
			if(System.IO.File.Exists(strDestFile))
				System.IO.File.Delete(strDestFile);

			string strError;
			IEnumerable<int> numbOfEntries = null;
			if (SQLite.Create(strDestFile))
	        {
				string strSql = "create table UrbanMeasurement (ID integer not null primary key autoincrement unique";
		        // Each key becomes a double-quoted column name with embedded quotes doubled, as
		        // SQL identifier quoting requires; a key a"b becomes "a""b". All columns are
		        // declared varchar2(255), which SQLite treats as text affinity.
		        foreach (KeyValuePair<string, object> oAttr in lstData[0])
			        strSql += ",\"" + oAttr.Key.Replace("\"", "\"\"") + "\" varchar2(255)";
				strSql += ")";

				SQLite.Execute(strDestFile, strSql, out strError);
				
				SQLite.Insert(strDestFile, "UrbanMeasurement", lstData, ref strError, ref numbOfEntries, false);

		        // The path is returned even if Execute or Insert wrote an error into strError;
		        // only a failed Create yields null.
		        return strDestFile;
	        }
	        else
		        return null;
        }

        #endregion

        #region Report Object Summary

        /// <summary>
        /// Create codebook of selected object
        /// </summary>
        /// <param name="arrObjects">Array of ObjectIds of objects to consider.</param>
        /// <returns>Codebook with ScCodes of all objects</returns>
        public static ScCodes ReportSummary(ObjectId[] arrObjects)
        {
            // Ids whose GetScCode returns null are skipped, so the codebook can be shorter than
            // the input array.
            ScCodes oCodes = new ScCodes();
            using (ProgressMeter pm = new ProgressMeter())
            {
                pm.Start("Ich analysiere " + arrObjects.Length.ToString() + " " + Version.Name + "-Objekte: ");
                pm.SetLimit(arrObjects.Length);
                foreach (ObjectId id in arrObjects)
                {
                    pm.MeterProgress();
                    ScCode oCode = ScObj.GetScCode(id);
                    if (oCode is not null)
                        oCodes.Add(oCode);
                }

                pm.Stop();

                // The codes are ordered by their Comb value before being returned.
                oCodes.Sort((Obj1, Obj2) => braraVia.Common.Convert.CompareTo(Obj1.Comb, Obj2.Comb, false));
                return oCodes;
            }
        }

        /// <summary>
        /// Create codebook of selected object
        /// </summary>
        /// <returns>Codebook with ScCodes of all objects</returns>
        public static ScCodes ReportSummary()
        {
            ScCodes oCodes = new ScCodes();
            // Selects every entity in the current editor that matches Filter.AllScObj. On
            // cancellation, error or an empty selection, an empty codebook is returned rather than
            // null.
            PromptSelectionResult res = Docs.CurrentEd.SelectAll(new SelectionFilter(Filter.AllScObj));
            if (res != null && res.Status == PromptStatus.OK && res.Value.Count > 0)
                oCodes = ReportSummary(res.Value.GetObjectIds());
            return oCodes;
        }

        /// <summary>
        /// Returns the path to the table with the summary for the active drawing 
        /// </summary>
        public static string ReportSummaryDatabaseName
        {
            get
            {
                // Same scheme as the urban measurement path, with the suffix _stat_ov.sqlite.
                return Path.Combine(Projects.GetDrawingDataDir(Docs.CurrentFile), Path.GetFileNameWithoutExtension(Docs.CurrentFile) + "_stat_ov.sqlite");
            }
        }

        /// <summary>
        /// Creates a database with the summary of given list of objects
        /// </summary>
        /// <param name="strDestFile">Full path to the target database. If <c>null</c> then <see cref="ReportSummaryDatabaseName"/> is used.</param>
        /// <returns>Nullvalue or the path.</returns>
        public static string ReportSummaryDatabase(string strDestFile, List<ScObj> lstObj)
        {
            // A null or empty list returns null without touching any existing database file.
            if (lstObj != null && lstObj.Count > 0)
            {
	            DataRecords oData = new DataRecords();
	            using (ProgressMeter pm = new ProgressMeter())
	            {
		            string strProfileName, strSCName;
		            pm.Start("Ich exportiere " + lstObj.Count.ToString() + " Datensätze in die Datenbank: ");
		            pm.SetLimit(lstObj.Count);
		            foreach (ScObj o in lstObj)
		            {
			            pm.MeterProgress();
			            DataRecord oRec = new DataRecord();
			            // Display names depend on the profile lookup. A known profile with a valid
			            // object uses the object's name. A known profile with an invalid object
			            // gets a placeholder carrying the code. An unknown profile gets
			            // placeholders for both the profile and the object.
			            var profile = ObjectProfiles.Installed[o.ScData.Prof];
			            if (profile != null)
			            {
				            strProfileName = profile.Name;
				            if (o.IsValid)
					            strSCName = o.Name;
				            else
					            strSCName = "Unbekanntes Objekt: " + o.ScData.Code;
			            }
			            else
			            {
				            strProfileName = "Unbekanntes Objektprofil: " + o.ScData.Prof;
				            strSCName = "Unbekanntes Objekt: " + o.ScData.Code;
			            }

			            // These keys are the field names handed to SQLite.Insert for the Summary
			            // table created by the resource script.
			            oRec.Add("PROF_ID", o.ScData.Prof);
			            oRec.Add("PROF_NAME", strProfileName);
			            oRec.Add("SC_ID", o.ScData.Code);
			            oRec.Add("SC_NAME", strSCName);
			            oRec.Add("CODE_SC7", o.ScData.Comb);
			            oRec.Add("TOPOL", GeometryTypeReader.ToInt(o.Topology));
						oRec.Add("LEG1", o.Legend1);
			            oRec.Add("LEG2", o.Legend2);
			            oRec.Add("NUMBOFENT", o.ScData.Count);

			            oData.Add(oRec);
		            }

		            pm.Stop();
	            }
				

	            // Delegates to the DataRecords overload, which applies the default path and
	            // replaces the old file.
	            return ReportSummaryDatabase(strDestFile, oData);
            }
            else
                return null;
        }

        /// <summary>
        /// Creates a database with the summary of given list of codes
        /// </summary>
        /// <param name="strDestFile">Full path to the target database. If <c>null</c> then <see cref="ReportSummaryDatabaseName"/> is used.</param>
        /// <returns>Nullvalue or the path.</returns>
        public static string ReportSummaryDatabase(string strDestFile, ScCodes lstCodes)
        {
            string strRet = null;

            // lstCodes must not be null; an empty codebook returns null.
            if (lstCodes.Count > 0)
            {
                // Create list with no objects read
                ScObjData.UseList = false;
                List<ScObj> lstObj = new List<ScObj>();
                lstCodes.ForEach((ScCode oCode) => lstObj.Add(new ScObj(oCode)));
                strRet = ReportSummaryDatabase(strDestFile, lstObj);
            }

            return strRet;
        }

        /// <summary>
        /// Creates a database with the summary of selected drawing objects.
        /// </summary>
        /// <param name="strDestFile">Full path to the target database. If <c>null</c> then <see cref="ReportSummaryDatabaseName"/> is used.</param>
        /// <param name="arrObjects">Array of ObjectIds of objects to consider. If <c>null</c>, all objects from active are considered.</param>
        /// <returns>Nullvalue or the path.</returns>
        public static string ReportSummaryDatabase(string strDestFile, ObjectId[] arrObjects = null)
        {
            ScCodes oCodes;
            // A null array summarises every matching object in the drawing; otherwise only the
            // given ids are used.
            if (arrObjects == null)
                oCodes = ReportSummary();
            else
                oCodes = ReportSummary(arrObjects);

            // If no codes are found, the result is null and no file is created or deleted.
            if (oCodes != null && oCodes.Count > 0)
                return ReportSummaryDatabase(strDestFile, oCodes);
            else
                return null;
        }

        /// <summary>
        /// Creates a database with the summary of given list of data records
        /// </summary>
        /// <param name="strDestFile">Full path to the target database. If <c>null</c> then <see cref="ReportSummaryDatabaseName"/> is used.</param>
        /// <param name="lstData">Data records to write into the summary table.</param>
        /// <returns>Nullvalue or the path.</returns>
        public static string ReportSummaryDatabase(string strDestFile, DataRecords lstData)
        {
	        if (string.IsNullOrEmpty(strDestFile))
				strDestFile = ReportSummaryDatabaseName;

			if (File.Exists(strDestFile))
				File.Delete(strDestFile);

            // Next the summary table will be created
			string strError;
			IEnumerable<int> numbOfEntries = null;

			if (SQLite.Create(strDestFile))
			{
				// The script comes from an embedded resource and must create the table named
				// Summary that the insert below targets.
				string strSql = ResourceHelper.GetString("braraVia.Analyse.CreateSummaryTable.sql");
				SQLite.Execute(strDestFile, strSql, out strError);

				SQLite.Insert(strDestFile, "Summary", lstData, ref strError, ref numbOfEntries, false);

				return strDestFile;
			}
            else
                return null;
        }

        #endregion
 
        #region Report Overlaps
        
        /// <summary>
        /// Returns true when no overlap file exists afterwards. It returns false only when the
        /// delete failed and the file is still there.
        /// </summary>
        public static bool ExportOverlapTableDelete(string strFile = null)
        {
            if (strFile == null)
                strFile = ExportOverlapTableName;

            if (!File.Exists(strFile))
                return true;
            else
            {
                // Exceptions from the delete are swallowed, so the result is decided by checking
                // again whether the file exists.
                try
                {
                    File.Delete(strFile);
                }
                catch
                {
                }

                if (!File.Exists(strFile))
                    return true;
                else
                    return false;
            }
        }

		public static string ExportOverlapTableName
		{
			get
			{
				// Same scheme as the other report paths, with the suffix _ovl.sqlite.
				return Path.Combine(Projects.GetDrawingDataDir(Docs.CurrentFile), Path.GetFileNameWithoutExtension(Docs.CurrentFile) + "_ovl.sqlite");
			}
		}

        /// <summary>
        /// Each input record needs the keys OV, O1, O2 and AREA. The output always goes to
        /// ExportOverlapTableName; callers cannot choose the path.
        /// </summary>
        public static string ExportOverlapTable(DataRecords lstData)
        {
            if (lstData != null && lstData.Count > 0)
            {
                DataRecords oData = new DataRecords();
                using (ProgressMeter pm = new ProgressMeter())
                {
                    pm.Start("Ich stelle die Daten von " + lstData.Count.ToString() + " Ergebnisflächen zusammen: ");
                    pm.SetLimit(lstData.Count);
                    foreach (DataRecord oRec in lstData)
                    {
                        pm.MeterProgress();

                        DataRecord oNewRec = new DataRecord();
                        string strHandle = oRec["OV"].ToString();
                        string strObj1Handle = oRec["O1"].ToString();
                        string strObj2Handle = oRec["O2"].ToString();
                        double dArea = braraVia.Common.Convert.ToDouble(oRec["AREA"]);

                        // The sign of the stored area shows whether both partners are known. With
                        // a missing partner handle, AREA 12.5 is stored as -12.5 with only the
                        // overlap handle. With both handles present, -12.5 becomes 12.5.
                        if (strObj1Handle == "" || strObj2Handle == "")
                        {
                            oNewRec.Add("AREA", -1d * Math.Abs(dArea));
                            oNewRec.Add("HANDLE_OVL", strHandle);
                        }
                        else
                        {
                            oNewRec.Add("AREA", Math.Abs(dArea));
                            oNewRec.Add("HANDLE_OVL", strHandle);
                            oNewRec.Add("HANDLE_P1", strObj1Handle);
                            oNewRec.Add("HANDLE_P2", strObj2Handle);

                            // The partner handles are resolved to ObjectIds and wrapped in ScObj
                            // to read each partner's code, profile id and name.
                            ScObj oObj1 = new ScObj(strObj1Handle.ToObjectId());
                            ScObj oObj2 = new ScObj(strObj2Handle.ToObjectId());

                            oNewRec.Add("CODE_NR_P1", oObj1.ScData.Code);
                            oNewRec.Add("CODE_NR_P2", oObj2.ScData.Code);
                            oNewRec.Add("ID_P1", oObj1.ScData.Prof);
                            oNewRec.Add("ID_P2", oObj2.ScData.Prof);
                            // The profile name is looked up from the object code, not from the
                            // profile id written to ID_P1/ID_P2.
                            oNewRec.Add("PROFILE_P1", ObjectProfiles.NameOf(oObj1.ScData.Code));
                            oNewRec.Add("PROFILE_P2", ObjectProfiles.NameOf(oObj2.ScData.Code));
                            oNewRec.Add("TYPUS_P1", oObj1.Name);
                            oNewRec.Add("TYPUS_P2", oObj2.Name);
                        }

                        oData.Add(oNewRec);
                    }

                    pm.Stop();
                }

                string strDestFile = ExportOverlapTableName;
                // delete an old file first
                if (File.Exists(strDestFile))
                    File.Delete(strDestFile);

                // now write the records to the database
                if (SQLite.Create(strDestFile))
                {
                    string strSql = ResourceHelper.GetString("braraVia.Analyse.CreateOverlapTable.sql");

                    string strError;
                    SQLite.Execute(strDestFile, strSql, out strError);
                    IEnumerable<int> numbOfEntries = null;
                    SQLite.Insert(strDestFile, "OVL", oData, ref strError, ref numbOfEntries, false);
                    return strDestFile;
                }
                else
                    return null;
            }
            else
            {
                // With no input records, any previous overlap file is removed so no earlier result
                // remains, and null is returned.
                ExportOverlapTableDelete();
                return null;
            }

        }

        #endregion

    }
}
