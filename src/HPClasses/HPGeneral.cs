/*
 * Static helpers grouped by region: registry lookups of file extensions and their descriptions,
 * drive type detection for a path, creation of Windows shortcuts, symmetric encryption and
 * decryption of strings, fitting an image into a fixed canvas, and fuzzy string matching by edit
 * distance. The methods share no state; GetDescription builds on ReadDefaultValue, and
 * GetNearestString builds on GetLevenshteinDistance.
 */
using Microsoft.CSharp.RuntimeBinder;
using ExtensionMethods;
using IWshRuntimeLibrary;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Drawing;

namespace HPClasses
{


    public class HPGeneral
    {

        #region FileType

        /// <summary>
        /// Each class key that starts with a dot becomes a wildcard pattern, so ".txt" gives
        /// "*.txt"; all other keys are skipped.
        /// </summary>
        public static List<String> GetRegisteredFileTypes()
        {
            RegistryKey classes = Registry.ClassesRoot;
            String[] SubKeyNames = classes.GetSubKeyNames();
            List<String> fileTypeNames = new List<String>();
            foreach (String eachSubKeyName in SubKeyNames)
            {
                if (eachSubKeyName == String.Empty)
                {
                    continue;
                }
                if (eachSubKeyName.StartsWith("."))
                {
                    fileTypeNames.Add("*" + eachSubKeyName);
                }
            }
            return fileTypeNames;
        }

        /// <summary>
        /// Opens the key under HKEY_CLASSES_ROOT read-only and returns its unnamed default value;
        /// it returns null when the key is missing or the value is not a string.
        /// </summary>
        public static string ReadDefaultValue(string regKey)
        {
            using (RegistryKey reg = Registry.ClassesRoot.OpenSubKey(regKey, false))
            {

                if (reg != null)
                {
                    return reg.GetValue("") as string;
                }
            }

            return null;
        }

        //Method 1:

        public static String GetFileDescription(string extension)
        {
            // Accepts the extension with or without a leading dot, reads the ProgID from the
            // extension key's default value, then returns the default value of that ProgID key. A
            // missing key gives "". Any exception is swallowed and keyEntry is returned as it
            // stands, so a ProgID key without a default value comes back as the ProgID itself.
            String keyEntry = String.Empty;
            try
            {
                if (extension.StartsWith(".") && extension.Length > 1)
                {
                    extension = extension.Substring(1);
                }

                using (RegistryKey extensionKey = Registry.ClassesRoot.OpenSubKey("." + extension, false))
                {
                    if (extensionKey == null)
                    {
                        return "";
                    }

                    keyEntry = extensionKey.GetValue("").ToString();
                }

                using (RegistryKey typeKey = Registry.ClassesRoot.OpenSubKey(keyEntry, false))
                {
                    if (typeKey == null)
                    {
                        return "";
                    }

                    keyEntry = typeKey.GetValue("").ToString();
                }
            }
            catch (Exception e)
            {

            }

            return keyEntry;
        }

        // Method 2

        public static string GetDescription(string ext)
        {
            // First tries the '<ext>file' key, so "txt" is looked up as "txtfile"; only when that
            // key has no default value does the method fall back to the extension's
            // OpenWithProgids list.
            if (ext.StartsWith(".") && ext.Length > 1) ext = ext.Substring(1);

            var res = ReadDefaultValue(ext + "file");

            if (!String.IsNullOrEmpty(res))
                return res;
            else
            {
                using (RegistryKey topKey = Registry.ClassesRoot.OpenSubKey("." + ext, false))
                {
                    if (topKey == null) return "";

                    // just list the registered ProgIDs and take the first one with a description;
                    // this may not give the "best" description, since applications can add themselves as a valid way to open a file.

                    using (RegistryKey openWithList = topKey.OpenSubKey("OpenWithProgids"))
                    {
                        if (openWithList == null) return "";

                        var values = openWithList.GetValueNames();

                        if (values == null || values.Length == 0) return "";

                        // Returns the first ProgID, in enumeration order, that has a non-empty
                        // description, or "" if none has one.
                        foreach (var progID in values)
                        {
                            res = ReadDefaultValue(progID);
                            if (!String.IsNullOrEmpty(res)) return res;
                        }
                    }
                }

                return "";
            }
        }


        /// <summary>
        /// Get the Type of given path via System.IO
        /// </summary>
        /// <param name="path">Given path to check</param>
        /// <returns>Type of the path</returns>
        public static DriveType GetPathDriveType(string path)
        {
            // A leading double backslash counts as a network path without checking the share.
            // Otherwise the first two characters must be a drive letter and a colon, so "C:\temp"
            // gives "C:", and a relative path such as "temp" gives Unknown.
            if (path.StartsWith(@"\\"))
            { return DriveType.Network; }
            //Get the drive letter
            string errleStr = path.Substring(0, 2);
            if (errleStr.Substring(1, 1) == ":")
            {
                DriveInfo drive = new DriveInfo(errleStr);
                if (drive != null)
                { return drive.DriveType; }
            }
            return DriveType.Unknown;
        }

        /// <summary>
        /// Writes the shortcut file at ShortCutName through the Windows Script Host COM object; any
        /// exception is caught and ignored.
        /// </summary>
        public static void CreateShortCut(string ShortCutName, string ShortCutTarget, string ShortCutArguments, string ShortCutDescription, string ShortCutWorkingDirectory, string ShortCutIcon)
        {
            try
            {
                WshShell shell = new WshShell();
                IWshShortcut link = (IWshShortcut)shell.CreateShortcut(ShortCutName);
                link.TargetPath = ShortCutTarget;
                link.Arguments = ShortCutArguments;
                link.Description = ShortCutDescription;
                link.WorkingDirectory = ShortCutWorkingDirectory;
                link.IconLocation = ShortCutIcon;
                link.Save();
            }
            catch { }

        }

        #endregion

        #region Security


        /// <summary>
        /// The MD5 digest of the UTF-8 Hash string gives a 16-byte key for TripleDES in ECB mode
        /// with PKCS7 padding, so no IV is involved and the same input with the same Hash always
        /// gives the same Base64 output. Decrypt must get the same Hash string to reverse it.
        /// </summary>
        public static string Encrypt(string EncryptString, string Hash)
        {
            string sEncrypted = string.Empty;
            byte[] oBuffer = Encoding.UTF8.GetBytes(EncryptString);

            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                byte[] aKey = md5.ComputeHash(Encoding.UTF8.GetBytes(Hash));

                TripleDESCryptoServiceProvider oTDES = new TripleDESCryptoServiceProvider()
                {
                    Key = aKey,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };

                using (TripleDESCryptoServiceProvider tDESAlg = oTDES)
                {
                    ICryptoTransform oTransform = tDESAlg.CreateEncryptor();
                    byte[] aEncrypted = oTransform.TransformFinalBlock(oBuffer, 0, oBuffer.Length);

                    sEncrypted = Convert.ToBase64String(aEncrypted, 0, aEncrypted.Length);
                }
            }

            return sEncrypted;
        }

        /// <summary>
        /// Inverse of Encrypt: Base64-decodes the input, derives the same key from Hash and
        /// decrypts to UTF-8 text. Input that is not valid Base64 makes Convert.FromBase64String
        /// throw FormatException before any key is derived.
        /// </summary>
        public static string Decrypt(string EncryptedString, string Hash)
        {
            string sEncrypted = string.Empty;
            byte[] aBuffer = Convert.FromBase64String(EncryptedString);

            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                byte[] aKey = md5.ComputeHash(Encoding.UTF8.GetBytes(Hash));

                TripleDESCryptoServiceProvider oTDES = new TripleDESCryptoServiceProvider()
                {
                    Key = aKey,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };

                using (TripleDESCryptoServiceProvider tDESAlg = oTDES)
                {
                    ICryptoTransform oTransform = tDESAlg.CreateDecryptor();
                    byte[] aEncrypted = oTransform.TransformFinalBlock(aBuffer, 0, aBuffer.Length);

                    sEncrypted = Encoding.UTF8.GetString(aEncrypted);
                }
            }

            return sEncrypted;
        }

        #endregion

        #region Math

        /// <summary>
        /// Scales the image evenly to fit Width × Height and centres it on a canvas filled with
        /// BackGroundColor. A 400×200 image into 100×100 gives ratios 0.25 for width and 0.5 for
        /// height; the smaller one, 0.25, is used, so the image is drawn at 100×50 with destY =
        /// (100 − 50) / 2 = 25, leaving bands above and below.
        /// </summary>
        public static Image FixedSize(Image imgPhoto, int Width, int Height, Color BackGroundColor)
        {
            int sourceWidth = imgPhoto.Width;
            int sourceHeight = imgPhoto.Height;
            int sourceX = 0;
            int sourceY = 0;
            int destX = 0;
            int destY = 0;

            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            nPercentW = ((float)Width / (float)sourceWidth);
            nPercentH = ((float)Height / (float)sourceHeight);

            // The tighter dimension sets the scale, and only the other axis gets a centring
            // offset.
            if (nPercentH < nPercentW)
            {
                nPercent = nPercentH;
                destX = System.Convert.ToInt16((Width - (sourceWidth * nPercent)) / 2);
            }
            else
            {
                nPercent = nPercentW;
                destY = System.Convert.ToInt16((Height - (sourceHeight * nPercent)) / 2);
            }

            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);

            // The output is always 24-bit RGB at the requested size, so transparent parts of the
            // source show the background colour.
            Bitmap bmPhoto = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            bmPhoto.SetResolution(imgPhoto.HorizontalResolution, imgPhoto.VerticalResolution);

            Graphics grPhoto = Graphics.FromImage(bmPhoto);
            grPhoto.Clear(BackGroundColor);
            grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            grPhoto.DrawImage(imgPhoto,
                new Rectangle(destX, destY, destWidth, destHeight),
                new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
                GraphicsUnit.Pixel);

            grPhoto.Dispose();
            return bmPhoto;

        }

        #endregion Math

        #region string compare

        /// <summary>
        /// Compute the distance between two strings.
        /// </summary>
        /// <see cref="http://www.dotnetperls.com/levenshtein"/>
        /// <remarks>minimum number of single-character edits (insertions, deletions or substitutions) required to change one string into the other</remarks>
        /// <param name = "source1">First source string</param>
        /// <param name = "source2">Second source string</param>
        /// <returns>The Levenshtein distance</returns>
        public static int GetLevenshteinDistance(string source1, string source2)
        {
            // Edit distance by dynamic programming: matrix[i, j] holds the distance between the
            // first i characters of source1 and the first j characters of source2. For "cat" and
            // "cut" only the middle substitution costs 1, so the result is 1.
            int source1Length = source1.Length;
            int source2Length = source2.Length;

            //Initialization of matrix with row size source1Length and columns size source2Length
            int[,] matrix = new int[source1Length + 1, source2Length + 1];

            // if one string is empty, then difference is the length of the other string
            if (source1Length == 0)
                return source2Length;

            if (source2Length == 0)
                return source1Length;

            //Initializing first row and first column of the matrix
            for (int i = 0; i <= source1Length; matrix[i, 0] = i++)
            {
            }

            // Row 0 and column 0 hold the cost of building a prefix from nothing, which is j
            // insertions or i deletions.
            for (int j = 0; j <= source2Length; matrix[0, j] = j++)
            {
            }

            //Calculate rest of the matrix
            for (int i = 1; i <= source1Length; i++)
            {
                for (int j = 1; j <= source2Length; j++)
                {
                    //Cost assigned as 0 if equal ,otherwise 1
                    int cost = (source2[j - 1] == source1[i - 1]) ? 0 : 1;

                    // Takes the cheapest of a deletion, an insertion, or a substitution or match,
                    // each reached from one of the three neighbouring cells.
                    matrix[i, j] = Math.Min(
                        Math.Min(matrix[i - 1, j] + 1, matrix[i, j - 1] + 1),
                        matrix[i - 1, j - 1] + cost);
                }
            }
            // return result
            return matrix[source1Length, source2Length];
        }

        /// <summary>
        /// Returns the closest candidate and its distance joined by '#', such as "house#1"; an
        /// exact match returns at once with "#0". On a tie the earliest candidate wins, because
        /// only a strictly smaller distance replaces it. An empty list gives an empty name followed
        /// by "#" and the starting value 10000000.
        /// </summary>
        public static string GetNearestString(string Source, List<string> CompareStrings)
        {
            double act = 10000000;
            double min = 10000000;
            string minStr = "";
            foreach (string comp in CompareStrings)
            {
                act = GetLevenshteinDistance(Source, comp);
                if (act == 0) { return comp + "#" + "0"; }
                if (act < min)
                {
                    min = act;
                    minStr = comp;
                }
            }
            return minStr + "#" + min.ToString();
        }

        #endregion



    }

}
