using System.Collections.Generic;
using System.IO;
namespace braraVia.AutoCAD
{
	/// <summary>
	/// Statische Klasse zum Extrahieren von Symbolinformationen aus SHX-Dateien.
	/// </summary>
	public static class SHX
	{
		/// <summary>
		/// Überprüfung, ob der Symbolname gültig ist.
		/// </summary>
		/// <param name="strName">Name des Symbols.</param>
		/// <returns>True, falls das Symbol mit den Kriterien übereinstimmt.</returns>
		private static bool IsValidSymbolName(string strName)
		{
			bool blnResult=true;
			char[] arrChar=strName.ToCharArray();
			int intAsciiCode,intCounter=0,intCount=arrChar.Length;
			while(blnResult&&intCounter<intCount)
			{
				intAsciiCode=(int)arrChar[intCounter];
				// Accepts only ASCII digits 0–9 and capital letters A–Z; lowercase, underscores
				// and any other characters reject the name. An empty string passes.
				if((intAsciiCode<48)||(intAsciiCode>57)&&(intAsciiCode<65)||(intAsciiCode>90))
					blnResult=false;
				intCounter++;
			}
			return blnResult;
		}
		/// <summary>
		/// Inhalt der Datei teilen und Symbolnamen auslesen.
		/// </summary>
		/// <param name="strFile">Pfad zur SHX-Datei.</param>
		/// <returns>Liste mit den ausgelesenen Symbolnamen.</returns>
		public static List<string> GetShapeNamesFromSHX(string strFile)
		{
			if(System.IO.File.Exists(strFile))
			{
				//Datei einlesen
				StreamReader stream=new StreamReader(strFile);
				//Dateiinhalt vollständig auslesen
				string strAll=stream.ReadToEnd();
				//Datei schliessen
				stream.Close();
				// Zero bytes are mapped to this separator so the file splits on one character.
				const char ChSep='ÿ';
				List<string> lstOut=new List<string>();
				string strShapeName;
				int nPos;
				string[] arrShapes;
				//NULLs in ÿ konvertieren
				strAll=strAll.Replace('\0',ChSep);
				//Position der Zeichenfolge prüfen
				nPos=strAll.IndexOf(ChSep);
				if(nPos>=0)
				{
					//Arrays in Shapes splitten
					arrShapes=strAll.Split(ChSep);
					// The last piece after the final separator is skipped.
					for(nPos=0;nPos<arrShapes.Length-1;nPos++)
					{
						strShapeName=arrShapes[nPos];
						//Nach ENQ-Zeichen suchen
						if(strShapeName.Contains('\u0005'.ToString()))
							strShapeName=strShapeName.Substring(strShapeName.IndexOf('\u0005')+1);
						//Namen mit höchstens 1 Zeichen ignorieren
						if((strShapeName.Length>1)&&IsValidSymbolName(strShapeName))
							lstOut.Add(strShapeName);
					}
				}
				return lstOut;
			}
			// A missing file returns null, while a file without names returns an empty list.
			return null;
		}
	}
}
