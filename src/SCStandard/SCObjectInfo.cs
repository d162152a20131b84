/*
 * Holds two plain property containers, one for an object profile and one for a database field
 * description, plus a parser for version strings. Only SCVersionInfo has logic. Its constructor
 * first splits the trimmed text at the first space into a version part and a date part. It then
 * splits the version at its first dot into major and minor, and finally rebuilds the six-digit
 * date with a fixed century and parses it. All its values are read-only after construction.
 */
using System;

using System.Windows.Forms;
using System.Drawing.Drawing2D;
using SelveDor;

namespace SCStandard
{
    /// <summary>
    /// Carries profile values without any checks; every property keeps whatever is assigned, and
    /// unset ones stay null, zero or DateTime.MinValue.
    /// </summary>
    public class SCObjectProfile
    {
        #region SCObjekProfile Eigenschaften

        private string m_Name;
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        private string m_UniqueID;
        public string UniqueID
        {
            get { return m_UniqueID; }
            set { m_UniqueID = value; }
        }

        private string m_Info;
        public string Info
        {
            get { return m_Info; }
            set { m_Info = value; }
        }

        private string m_Legendentext1;
        public string Legendentext1
        {
            get { return m_Legendentext1; }
            set { m_Legendentext1 = value; }
        }

        private string m_Legendentext2;
        public string Legendentext2
        {
            get { return m_Legendentext2; }
            set { m_Legendentext2 = value; }
        }

        private int m_Wert1;
        public int Wert1
        {
            get { return m_Wert1; }
            set { m_Wert1 = value; }
        }

        private int m_Wert2;
        public int Wert2
        {
            get { return m_Wert2; }
            set { m_Wert2 = value; }
        }

        private int m_Wert3;
        public int Wert3
        {
            get { return m_Wert3; }
            set { m_Wert3 = value; }
        }

        private int m_Count;
        public int Count
        {
            get { return m_Count; }
            set { m_Count = value; }
        }

        private DateTime m_LastChanged;
        public DateTime LastChanged
        {
            get { return m_LastChanged; }
            set { m_LastChanged = value; }
        }

        private DateTime m_ImportDate;
        public DateTime ImportDate
        {
            get { return m_ImportDate; }
            set { m_ImportDate = value; }
        }

        #endregion

    }

    /// <summary>
    /// Class for Object Description information
    /// </summary>
    public class VOdbFieldInfo
    {

        /// <summary>
        /// Plain holder for a field's name, length and type; nothing here validates that the length
        /// matches the type.
        /// </summary>
        private string m_FieldName;
        public string FieldName
        {
            get { return m_FieldName; }
            set { m_FieldName = value; }
        }

        private int m_FieldLength;
        public int FieldLength
        {
            get { return m_FieldLength; }
            set { m_FieldLength = value; }
        }

        private string m_FieldType;
        public string FieldType
        {
            get { return m_FieldType; }
            set { m_FieldType = value; }
        }
    }

    /// <summary>
    /// Klasse zum Zerlegen einer Versionsangabe in Haupt-, Unterversion und Datum.
    /// </summary>
    public class SCVersionInfo
    {
        /// <summary>
        /// Holds the text before the first dot, or the whole version text when it has no dot; only
        /// the constructor sets it.
        /// </summary>
        private string m_MajorVersion;
        public string MajorVersion
        {
            get { return m_MajorVersion; }
        }

        /// <summary>
        /// Stays null when the version text contains no dot; further dots stay in this part, so
        /// "2.00.03" gives major "2" and minor "00.03".
        /// </summary>
        private string m_MinorVersion;
        public string MinorVersion
        {
            get { return m_MinorVersion; }
        }
        /// <summary>
        /// Stays DateTime.MinValue when no space separates a date part from the version.
        /// </summary>
        private DateTime m_VersionDate;
        public DateTime VersionDate
        {
            get { return m_VersionDate; }
        }

        /// <summary>
        /// Starts empty so the length check below skips date parsing when the input has no space.
        /// </summary>
        private string m_VersionDateAsString = string.Empty;

            /// <summary>
        /// Constructor to initialize a SCVersion object setting the current version number. 
        /// The version tag is expected in the following format 
        /// major.minor DDMMYY
        /// e.g. 
        /// 2.00.03 011110
        /// </summary>
        public SCVersionInfo(string VersionInfo)
        {
            string sVersionInfo = VersionInfo.Trim();
            // Only the first space counts; everything after it, including further spaces, becomes
            // the date part.
            int iDate= sVersionInfo.Trim().IndexOf(' ');

            m_MajorVersion = sVersionInfo;
            if (iDate > 0)
            {
                m_MajorVersion = sVersionInfo.Substring(0, iDate);
                m_VersionDateAsString = sVersionInfo.Substring(iDate + 1);
            }
            int iMinor = m_MajorVersion.IndexOf('.');
            if (iMinor > 0)
            {
                m_MinorVersion = m_MajorVersion.Substring(iMinor + 1);
                m_MajorVersion = m_MajorVersion.Substring(0, iMinor);
            }

            // Expects at least six characters in DDMMYY order; characters past the sixth are
            // dropped, and the year always gets the prefix 20, so two digits YY are read as 20YY.
            if (m_VersionDateAsString.Length > 0)
            {
                m_VersionDateAsString = m_VersionDateAsString.Substring(0, 2) + "." + m_VersionDateAsString.Substring(2, 2) + ".20" + m_VersionDateAsString.Substring(4, 2);
                // The date is read as "DD.MM.YYYY" whatever the current culture.
                m_VersionDate = DateTime.ParseExact(m_VersionDateAsString, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);                
            }
        }
    }
}
