/*
 * Extracts shape names from an .SHX file by reading it as text and splitting it on NUL characters.
 * From each segment, anything up to and including its first char 5 is removed, and the rest is
 * kept when it is longer than one character and IsValidSymbolName accepts it. A missing file
 * yields null.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace braraVia.AutoCAD
{
    public static class SHX
    {
        private static bool IsValidSymbolName(string strName)
        {
            bool blnValid = true;
            var chars = strName.ToCharArray();

            int nVar, i = 0, j = chars.Length;

            while ((blnValid) && (i < j))
            {
                nVar = (int)chars[i];

                // Accepts only ASCII digits 0-9 (48-57) and uppercase A-Z (65-90); an empty string
                // passes, so callers must check length themselves.
                if ((nVar < 48 || nVar > 57) && (nVar < 65 || nVar > 90))
                    blnValid = false;

                i++;
            }

            return blnValid;
        }

        public static List<string> GetShapeNamesFromSHX(string strFile)
        {
            if (File.Exists(strFile))
            {
                //read .SHX file
                StreamReader sr = new StreamReader(strFile);
                string strContents = sr.ReadToEnd();
                sr.Close();

                int nStart, nVar;
                string strPart;
                char sep = (char)255;

                List<string> lstShapes = new List<string>();
                strContents = strContents.Replace((char)0, sep);

                nStart = strContents.IndexOf(sep);

                if (nStart >= 0)
                {
                    string[] strShapes = strContents.Split(sep);

                    // The final segment is skipped: "AB\0CD" splits into AB and CD, and only AB is
                    // tested.
                    for (nVar = 0; nVar < strShapes.Length - 1; nVar++)
                    {
                        strPart = strShapes[nVar];

                        if (strPart.Contains(((char)5).ToString()))
                            strPart = strPart.Substring(strPart.IndexOf((char)5) + 1);

                        if (strPart.Length > 1 && IsValidSymbolName(strPart))
                            lstShapes.Add(strPart);
                    }
                }

                return lstShapes;
            }
            else
                return null;
        }
    }
}
