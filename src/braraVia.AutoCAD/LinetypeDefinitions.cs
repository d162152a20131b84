/*
 * Collects linetype patterns from the .lin files on the AutoCAD search paths. LinetypeFiles picks
 * the files and drops whichever of acad.lin and acadiso.lin does not match AcadUsesIsometric.
 * LinetypeDefinition.FromFile parses each file into definitions. LinetypePatterns joins the
 * results and advances a progress meter once per file.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;

namespace braraVia.AutoCAD
{
	public struct LinetypeDefinition
	{
		private String _Description;
		private String _FileName;
		private String _PatternName;
		private String _Definition;

		/// <summary>
		/// Each property stores and returns null as an empty string, so callers never see null,
		/// even on a default struct.
		/// </summary>
		public String Definition { get { return _Definition == null ? "" : _Definition; } set { _Definition = value != null ? value : "";} }
		public String Description { get { return _Description == null ? "" : _Description; } set { _Description = value != null ? value : ""; } }
		public String FileName { get { return _FileName == null ? "" : _FileName; } set { _FileName = value != null ? value : new String(' ', 0); } }
		public String PatternName { get { return _PatternName == null ? "" : _PatternName; } set { _PatternName = value != null ? value : new String( ' ', 0); } }

		public LinetypeDefinition(String strFile, String strName, String strDesc, String strDef)
		{
			if (strFile == null) strFile = "";
			if (strName == null) strName = "";
			if (strDesc == null) strDesc = "";
			if (strDef == null) strDef = "";

			this._Description = strDesc;
			this._FileName = strFile;
			this._PatternName = strName;
			this._Definition = strDef;
		}
		public void Clear()
		{
			this._Definition = "";
			this._Description = "";
			this._FileName = "";
			this._PatternName = "";
		}

		/// <summary>
		/// A line starting with * opens a pattern, with the name before the first comma and the
		/// description after it. A following A line completes it. For example, *DASHED,Dashed __ __
		/// followed by A,.5,-.25 yields name DASHED, description "Dashed __ __" and that A line as
		/// the definition.
		/// </summary>
		public static List<braraVia.AutoCAD.LinetypeDefinition> FromFile(String strFile)
		{
			List<braraVia.AutoCAD.LinetypeDefinition> aResult = new List<braraVia.AutoCAD.LinetypeDefinition>();

			if (strFile != null && strFile != "" && File.Exists(strFile))
			{
				FileStream oFileStream = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				StreamReader oReader = new StreamReader(strFile, Encoding.Default );
				braraVia.AutoCAD.LinetypeDefinition oCurrentType = new braraVia.AutoCAD.LinetypeDefinition();
				while (true)
				{
					String strLine = oReader.ReadLine();
					if (strLine == null)
						break;

					strLine = strLine.Trim(new char[] { '\t', ' ', '\t' });

					// Trimmed lines shorter than two characters and ;-comment lines are skipped.
					if (strLine.Length < 2)
						continue;

					if (strLine.Substring(0, 1) == ";")
						continue;

					if (strLine.Substring(0, 1) == "*") // Begin of new pattern definition
					{
						strLine = strLine.Substring(1);
						if (strLine.Contains(","))
						{
							int nSeparatorPosition = strLine.IndexOf(',');
							oCurrentType.PatternName = strLine.Substring(0, nSeparatorPosition);
							if (strLine.Length > nSeparatorPosition)
								oCurrentType.Description = strLine.Substring(nSeparatorPosition + 1);
						}
						else
							oCurrentType.PatternName = strLine;
						oCurrentType.FileName = strFile;
					}
					else if ((strLine.Substring(0, 1).ToUpper() == "A") && (strLine.Substring(1).Trim().Substring(0, 1) == ",") && oCurrentType.PatternName != "")
					{
						oCurrentType.Definition = strLine;

						// Add current type to list of results
						aResult.Add(oCurrentType);
						oCurrentType.Clear();
					}
				}
				oCurrentType.Clear();

				oReader.Close();
				oReader.Dispose();
				oReader = null;
				oFileStream.Close();
				oFileStream.Dispose();
				oFileStream = null;
			}
			return aResult;
		}

		public override string ToString()
		{
			if (PatternName != "" && FileName != "")
				return "Linientyp " + PatternName + " in " + FileName;
			else if (PatternName != "")
				return "Linientyp " + PatternName;
			else if (FileName != "")
				return "unbenannter Linientyp in " + FileName;
			else
				return "unbenannter Linentyp";
		}
	}
	public static class Linetypes
	{
		/// <summary>
		/// acad.lin is accepted only when isIso is false and acadiso.lin only when it is true.
		/// Every other .lin file is always accepted. Names are compared case-insensitively through
		/// ToUpper.
		/// </summary>
		public static Boolean FileMatchesToSetting(String strFile, Boolean isIso)
		{
			String strFileName = System.IO.Path.GetFileNameWithoutExtension(strFile).ToUpper();
			if (strFileName != "ACAD" && strFileName != "ACADISO")
			{
				return true; // Select all others
			}
			else if (strFileName == "ACAD" && !isIso)
			{
				return true;
			}
			else if (strFileName == "ACADISO" & isIso)
			{
				return true;
			}
			else
				return false;
		}

		public static List<String> LinetypeFiles
		{
			get
			{
				List<String> results = new List<String>();
				Boolean isIso = AcadApp.AcadUsesIsometric;
				foreach (String strFolder in AcadApp.AcadSearchPaths)
				{
					try
					{
						DirectoryInfo searchPath = new DirectoryInfo(strFolder);
						// Only the top level of each folder is searched. A folder that cannot be
						// read is logged through ScError and skipped, and the remaining paths are
						// still scanned.
						FileInfo[] oFileInfos = searchPath.GetFiles("*.lin");
						if (oFileInfos != null && oFileInfos.Length > 0)
							foreach (var strFile in oFileInfos)
								if (braraVia.AutoCAD.Linetypes.FileMatchesToSetting(strFile.FullName, isIso))
									results.Add(strFile.FullName);
					}
					catch
					{
						braraVia.SelraTix.ScError.Add("braraVia.AutoCAD.LinetypeFiles_get", "Kann nicht auf Pfad zugreifen: " + strFolder, "Meldung");
					}
				}
				return results;
			}
		}
		public static List<LinetypeDefinition> LinetypePatterns
		{
			get
			{
				List<LinetypeDefinition> oResults = new List<braraVia.AutoCAD.LinetypeDefinition>();

				List<String> linetypeFiles = braraVia.AutoCAD.Linetypes.LinetypeFiles;
				
				// The limit equals the file count, with one step per parsed file.
				ProgressMeter pm = new ProgressMeter();
				pm.SetLimit(linetypeFiles.Count);
			    pm.Start("Ich suche Linientypen...");
				
				foreach (var strFile in linetypeFiles)
				{
					oResults.AddRange(LinetypeDefinition.FromFile(strFile));
					pm.MeterProgress();
				}
				
				pm.Stop();
				pm.Dispose();
				pm = null;
				
				return oResults;
			}
		}
	}
}
