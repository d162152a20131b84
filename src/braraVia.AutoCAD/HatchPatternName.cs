using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace braraVia.AutoCAD;

/// <summary>
/// Structur für die Verwendung von Schraffurmustern in AutoCAD
/// </summary>
public struct HatchPatternName {

	private string _Description;
	private string _FileName;
	private string _PatternName;

	/// <summary>
	/// Description returns or sets the HatchPatternName's Description
	/// </summary>
	public string Description {
		get {
			// The getters and setters map null to an empty string, so callers never see null.
			return _Description == null ? "" : _Description;
		}
		set {
			_Description = value != null ? value : "";
		}
	}
	/// <summary>
	/// FileName returns or sets the HatchPatternName's FileName
	/// </summary>
	public string FileName {
		get {
			return _FileName == null ? "" : _FileName;
		}
		set {
			_FileName = value != null ? value : "";
		}
	}
	/// <summary>
	/// PatternName returns or sets the HatchPatternName's PatternName
	/// </summary>
	public string PatternName {
		get {
			return _PatternName == null ? "" : _PatternName;
		}
		set {
			_PatternName = value != null ? value : "";
		}
	}

	/// <summary>
	/// Constructs a new HatchPatternName with the specified file, pattern name, and description.
	/// </summary>
	/// <param name="strFile">Name of the file</param>
	/// <param name="strName">Name of the pattern</param>
	/// <param name="strDesc">Description</param>
	public HatchPatternName(string strFile, string strName, string strDesc) {
		if(strFile == null) strFile = "";
		if(strName == null) strName = "";
		if(strDesc == null) strDesc = "";
		_Description = strDesc;
		_FileName = strFile;
		_PatternName = strName;
	}
	/// <summary>
	/// Erzeugt anhand einer Schraffurdatei (<b>.pat</b>) eine Liste von verfügbaren Mustern.
	/// </summary>
	public static List<HatchPatternName> FromFile(string strFile) {
		List<HatchPatternName> retVal = new List<HatchPatternName>();
		// A missing or empty path gives an empty list, not an exception.
		if(strFile != null && strFile != "" && File.Exists(strFile)) {
			FileStream	fs = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			StreamReader sr = new StreamReader(strFile, Encoding.Default);
			// Only ACAD and ACADISO files are scanned for every pattern; any other file yields
			// just its first pattern.
			bool isAcad = ((Path.GetFileNameWithoutExtension(strFile).ToUpper() == "ACADISO") || (Path.GetFileNameWithoutExtension(strFile).ToUpper() == "ACAD"));
			do {
				string line = sr.ReadLine();
				// continue in a do-while jumps to the EndOfStream test, so skipped lines still end
				// the loop at end of file.
				if(line == null) continue;
				line = line.Trim(new char[] { '\t', ' ', '\t' });
				// Lines shorter than two characters after trimming cannot hold a header and are
				// skipped.
				if(line.Length < 2) continue;
				if(line.Substring(0, 1) != ";") {
					// A header line has the form *NAME,description; the name is the text before
					// the first comma.
					if(line.Substring(0, 1) == "*") {
						line = line.Substring(1);
						string strName = "";
						string strDesc = "";
						if(line.Contains(",")) {
							int idx = line.IndexOf(',');
							strName = line.Substring(0, idx);
							if(line.Length > idx)
								strDesc = line.Substring(idx + 1);
						} else
							strName = line;
						if(strName != "") {
							retVal.Add(new HatchPatternName(strFile, strName, strDesc));
							if(isAcad) continue;
							// Non-standard files stop after their first named pattern.
							break;
						}
					} else {
						continue;
					}
				}
			} while(!sr.EndOfStream);
			sr.Close(); sr.Dispose(); sr = null;
			fs.Close(); fs.Dispose(); fs = null;
		}
		return retVal;
	}
	/// <summary>
	/// ToString() is overridden for debugging purposes and to describe the HatchPatternName and it's properties.
	/// </summary>
	public override string ToString() {
		if(PatternName != "" && FileName != "") return "Schraffurmuster " + PatternName + " in " + FileName;
		else if(PatternName != "") return "Schraffurmuster " + PatternName;
		else if(FileName != "") return "unbenanntes Schraffurmuster in " + FileName;
		else return "unbenanntes Schraffurmuster";
	}
}
