/*
 * Reads an XPlanGML schema set into memory and writes it into a copy of a SQLite database. The set
 * is a root schema document, the schema parts it includes, enumeration dictionaries and
 * per-feature definition files, and they become Enumerations and FeatureTypes. Calls must run in
 * order. GetSchemaFiles sets Version, TargetNamespace and Schema and fills the file lists.
 * ReadSchema builds enumerations, feature types and properties from those lists. WriteSchema
 * copies the source database to a version-named target and replaces its schema tables. When
 * ImportCases is set, it also carries conversion cases and export/import rules over from the
 * source database, renaming features and attributes through a mapping file. Progress messages go
 * to a log file and to the ProgressChanged event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Data;
using System.Text;

using braraVia.IO;
using braraVia.Common;
using braraVia.ADO;
using braraVia.XPlan.Schema;
using braraVia.SelraTix.XPlanGML.SQL;

using ScReferenceData;

using System.Data.SQLite;
using System.Reflection;

namespace braraVia.SelraTix.XPlanGML.Schema
{
    /// <summary>
    /// Daten
    /// </summary>
    public class SchemaReader
    {
        /// <summary>
        /// Regex for HTTP directory listings of definition files named like xplan_BP_Plan.xml,
        /// which yields name BP_Plan and pre BP; GetFiles uses it when the URL lacks "6.1".
        /// </summary>
        private const string definitionFilesPattern = "a href=\"(?<file>xplan_(?<name>(?<pre>BP|SO|LP|FP|XP|RP)_[\\w\\d_]+)\\.xml)\"";
        /// <summary>
        /// Listing pattern for definition files in the layout whose URL contains "6.1", such as
        /// BP_Plan.definitions.xml, which yields name BP_Plan.
        /// </summary>
        private const string definitionFilesPattern61 = "a href=\"(?<file>(?<name>(?<pre>BP|SO|LP|FP|XP|RP)_[\\w\\d]+).definitions.xml)\"";
        /// <summary>
        /// Listing pattern for enumeration files, such as BP_Zweckbestimmung.xml; ReadSchema uses
        /// it when EnumerationsUrl is an HTTP folder rather than a single XML file.
        /// </summary>
        private const string enumerationFilesPattern61 = "a href=\"(?<file>(?<name>(?<pre>BP|SO|LP|FP|XP|RP)_[\\w\\d]+).xml)\"";

        /// <summary>
        /// Die Quell-Datenbank
        /// </summary>
        private string sourcedb;
        /// <summary>
        /// Schema-Dateien (ohne leere Dateien)
        /// </summary>
        private readonly List<string> schemafiles;
        /// <summary>
        /// Alle Def-Dateien
        /// </summary>
        private readonly List<string> definitionfiles;
        /// <summary>
        /// Filled by ReadSchema and written to the database by WriteSchema; the first entry is the
        /// Boolean enumeration added before any file is read.
        /// </summary>
        private readonly Enumerations enumerations;
        /// <summary>
        /// Feature types collected from the schema parts; ReadSchema also attaches their
        /// properties, descriptions and domains.
        /// </summary>
        private readonly FeatureTypes featuretypes;
        /// <summary>
        /// Feature renamings from ScObjectMapping.txt, loaded once by the static constructor and
        /// shared by all instances; empty when the file is missing.
        /// </summary>
        private static readonly List<FeatureTypeMapping> FeatureMapping;
        /// <summary>
        /// Per-feature attribute renamings from the same mapping file; CreateXCases uses them when
        /// an old attribute name no longer exists.
        /// </summary>
        private static readonly List<FeatureAttributeMapping> PropertyMapping;

        /// <summary>
        /// Die URL zum Schema
        /// </summary>
        public string SchemaLocationUrl { get; set; }
        /// <summary>
        /// Der File-Pfad bzw. die HTTP-Adresse eines schon vorgenerierten Schemas
        /// </summary>
        public string SchemaContentsUrl { get; private set; }
        /// <summary>
        /// URL zur Enumerations-Datei
        /// </summary>
        public string EnumerationsUrl { get; set; }
        /// <summary>
        /// URL zur Definitions-Datei
        /// </summary>
        public string DefinitionsUrl { get; set; }
        /// <summary>
        /// Must be set before GetSchemaFiles, because TargetDatabasefile, and so Schema, is built
        /// from this file's directory.
        /// </summary>
        public string SourceDatabasefile
        {
            get { return sourcedb; }
            set
            {
                // Null or empty is rejected before the existence check, so a missing file and an
                // unset value raise different exceptions.
                if (string.IsNullOrEmpty(value)) throw new ArgumentNullException("sourcedb", "sourcedb not defined");
                if (!System.IO.File.Exists(value)) throw new System.IO.FileNotFoundException("sourcedb not found", value);
                sourcedb = value;
            }
        }
        /// <summary>
        /// Aus der Datename die Version herauslesen
        /// </summary>
        public string TargetDatabasefile
        {
            // Returns null while Version is unset; WriteSchema relies on that to detect that
            // GetSchemaFiles has not run.
            get
            {
                // Example: Version "6.10" loses its trailing zero to become "6.1", giving
                // XPlanGML.v6.1.db; "6.0" becomes "6." and then "6", giving XPlanGML.v6.db.
                if (string.IsNullOrEmpty(Version)) return null;
                // ggf punkte am Ende entfernen (6.10 --> 6.1)
                string strVers = Version.TrimEnd('0');
                strVers = strVers.TrimEnd('.');
                // The target always lands in the same directory as the source database.
                return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(SourceDatabasefile), string.Format("XPlanGML.v{0}.db", strVers));
            }
        }
        public string Version { get; private set; }
        public string TargetNamespace { get; private set; }
        /// <summary>
        /// Turns the version text into a number with at most one decimal part, parsed with the
        /// invariant culture so '.' is the separator under any locale.
        /// </summary>
        public double VersionValue
        {
            get
            {
                // Example traces: "" gives 0, "6" gives 6, "5.4" gives 5.4, and "5.4.1" is cut
                // before its second dot to "5.4".
                if (string.IsNullOrEmpty(Version)) return 0;
                if (!Version.Contains('.')) return int.Parse(Version);
                if (Version.Where(c => c == '.').Count() == 1) return double.Parse(Version, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                // n is the position of the second dot; it is searched from just after the first
                // dot.
                int n = Version.IndexOf('.', Version.IndexOf('.') + 1);
                string s = Version.Substring(0, n);
                return double.Parse(s, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Created in GetSchemaFiles from the target path and VersionValue; CreateXCases hands it
        /// to every XFeature it builds.
        /// </summary>
        public SchemaVersion Schema { get; private set; }
        /// <summary>
        /// When set, WriteSchema runs CreateXCases and the four follow-up SQL scripts; the two
        /// flags below only take effect inside CreateXCases, so they depend on this one.
        /// </summary>
        public bool ImportCases { get; set; }
        public bool ImportExporttable { get; set; }
        public bool ImportImporttable { get; set; }

        /// <summary>
        /// Raised by Progress after the message has been appended to the log file.
        /// </summary>
        public event EventHandler<SchemaReaderEventArgs> ProgressChanged;

        /// <summary>
        /// Each call builds a new list of names, so callers get a snapshot, not the live
        /// collection.
        /// </summary>
        public IEnumerable<string> EnumerationNames
        {
            get { return enumerations.Select(e => e.Name).ToList(); }
        }
        public Enumerations Enumerations
        {
            get { return enumerations; }
        }
        public IEnumerable<string> Features
        {
            get { return featuretypes.Select(e => e.Name).ToList(); }
        }
        public FeatureTypes FeatureTypes
        {
            get { return featuretypes; }
        }
        /// <summary>
        /// Unlike EnumerationNames, this and DefinitionFiles hand out the live lists, typed as
        /// IEnumerable.
        /// </summary>
        public IEnumerable<string> SchemaFiles
        {
            get { return schemafiles; }
        }
        public IEnumerable<string> DefinitionFiles
        {
            get { return definitionfiles; }
        }

        /// <summary>
        /// Loads the renaming table once per process from ScObjectMapping.txt next to the executing
        /// assembly. Lines with two fields become feature renamings; lines with three become
        /// attribute renamings. Lines with any other field count are ignored.
        /// </summary>
        static SchemaReader()
        {
            FeatureMapping = new List<FeatureTypeMapping>();
            PropertyMapping = new List<FeatureAttributeMapping>();

            string strFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ScObjectMapping.txt");
            if (System.IO.File.Exists(strFile))
            {
                foreach (string strLine in System.IO.File.ReadLines(strFile))
                {
                    // Blank lines, whitespace-only lines and lines starting with '#' after
                    // trimming are comments.
                    if (!string.IsNullOrEmpty(strLine) && !string.IsNullOrEmpty(strLine.Trim()) && !strLine.Trim().StartsWith("#"))
                    {
                        // Outer semicolons are removed before splitting, so "BP_A;BP_B;" gives two
                        // fields, not three with an empty last one.
                        string strRow = strLine.Trim().Trim(';');
                        string[] strArr = strRow.Split(';');
                        // Each field is trimmed, so spaces around the separators do not end up in
                        // the names.
                        if (strArr.Length == 2) FeatureMapping.Add(new FeatureTypeMapping(strArr[0].Trim(), strArr[1].Trim()));
                        else if (strArr.Length == 3) PropertyMapping.Add(new FeatureAttributeMapping(strArr[0].Trim(), strArr[1].Trim(), strArr[2].Trim()));
                    }
                }
            }
        }

        /// <summary>
        /// Only creates empty collections; no file or URL is read until GetSchemaFiles runs.
        /// </summary>
        public SchemaReader()
        {
            schemafiles = new List<string>();
            definitionfiles = new List<string> { };
            enumerations = new Enumerations();
            featuretypes = new FeatureTypes();
        }

        /// <summary>
        /// Every message is written to the log before listeners are notified, so a log write
        /// failure stops the event from being raised.
        /// </summary>
        private void Progress(string msg)
        {
            Log(msg);
            ProgressChanged?.Invoke(this, new SchemaReaderEventArgs(msg));
        }

        /// <summary>
        /// Resolves the root schema at SchemaLocationUrl into the schema part list and reads the
        /// definition file list from DefinitionsUrl. Version and TargetNamespace are read from the
        /// root element's attributes, and Schema is created here. Both lists are appended to, so a
        /// second call on the same instance adds every file again.
        /// </summary>
        public void GetSchemaFiles()
        {
            if (string.IsNullOrEmpty(SchemaLocationUrl)) throw new ArgumentNullException("SchemaUrl", "schema-url not defined");
            if (string.IsNullOrEmpty(EnumerationsUrl)) throw new ArgumentNullException("EnumerationsUrl", "enumeration-url not defined");
            if (string.IsNullOrEmpty(DefinitionsUrl)) throw new ArgumentNullException("DefinitionsUrl", "definition-url not defined");

            // The root document must carry version and targetNamespace attributes; reading .Value
            // of a missing one throws a NullReferenceException.
            using (XmlReader reader = XmlReader.Create(SchemaLocationUrl))
            {
                XDocument xRoot = XDocument.Load(reader);
                // Version
                Version = xRoot.Root.Attribute("version").Value;
                // Namespace
                TargetNamespace = xRoot.Root.Attribute("targetNamespace").Value;

                // TargetDatabasefile needs Version, which was set just above, and
                // SourceDatabasefile, which must already be set.
                Schema = new SchemaVersion(TargetDatabasefile, VersionValue);

                // XPlanGML-include reinladen
                XNamespace ns = xRoot.Root.Name.Namespace;
                // Only the first include of the root document is used to locate the document that
                // lists the schema parts.
                XElement xInclude = xRoot.Root.Element(ns + "include");
                if (xInclude != null)
                {
                    XAttribute xSchemaLocation = xInclude.Attribute("schemaLocation");
                    if (xSchemaLocation != null)
                    {
                        // eine relative vom url ableiten
                        if (SchemaLocationUrl.Contains("/"))
                        {
                            // The include path is joined to the root URL's directory, so
                            // "a/b/root.xsd" with include "XPlanGML.xsd" gives "a/b/XPlanGML.xsd".
                            // Without a separator, LastIndexOf yields -1 and the include path is
                            // used alone.
                            SchemaContentsUrl = SchemaLocationUrl.Substring(0, SchemaLocationUrl.LastIndexOf('/') + 1) + xSchemaLocation.Value;
                        }
                        else
                        {
                            SchemaContentsUrl = SchemaLocationUrl.Substring(0, SchemaLocationUrl.LastIndexOf("\\") + 1) + xSchemaLocation.Value;
                        }
                    }
                }
                else
                {
                    // Roots without an include only get a default when the URL contains "6.1":
                    // XPlanGML.xsd beside the root. Any other URL leaves SchemaContentsUrl empty,
                    // and the check below throws.
                    if (SchemaLocationUrl.Contains("6.1"))
                    {
                        if (SchemaLocationUrl.Contains("/"))
                        {
                            SchemaContentsUrl = SchemaLocationUrl.Substring(0, SchemaLocationUrl.LastIndexOf('/') + 1) + "XPlanGML.xsd";
                        }
                        else
                        {
                            SchemaContentsUrl = SchemaLocationUrl.Substring(0, SchemaLocationUrl.LastIndexOf("\\") + 1) + "XPlanGML.xsd";
                        }

                    }
                }
            }
            // The message reports that the include tag with the schemaLocation could not be found
            // in the named root document.
            if (string.IsNullOrEmpty(SchemaContentsUrl)) throw new Exception(string.Format("Ich konnte das include-Tag mit der SchemaLocation in der {0} nicht finden!", SchemaLocationUrl));
            // This document's include elements list the actual schema parts that ReadSchema
            // parses.
            using (XmlReader reader = XmlReader.Create(SchemaContentsUrl))
            {
                XDocument xSchema = XDocument.Load(reader);
                XNamespace ns = xSchema.Root.Name.Namespace;

                // Base directory of the contents document, up to and including its last '/', or
                // its last '\\' when there is no '/'.
                string strUrl = SchemaContentsUrl.Substring(0, SchemaContentsUrl.LastIndexOf(SchemaContentsUrl.Contains('/') ? '/' : '\\') + 1);
                // Schema-Teile
                foreach (var e in xSchema.Root.Elements(ns + "include"))
                {
                    // Paths containing a backslash are joined as plain file paths; anything else
                    // is resolved as a URL against the base through Network.ResolveUrl.
                    string fname = (SchemaContentsUrl.Contains('\\') ? strUrl + e.Attribute("schemaLocation").Value : braraVia.Common.Network.ResolveUrl(strUrl, e.Attribute("schemaLocation").Value));
                    schemafiles.Add(fname);
                }
            }

            // Def-Dateien
            definitionfiles.AddRange(GetFiles(DefinitionsUrl));
        }

        /// <summary>
        /// Lists definition files. HTTP sources are listed through a regex over their listing, with
        /// the pattern chosen by whether the URL contains "6.1". Local folders return every
        /// top-level *.xml file regardless of naming.
        /// </summary>
        private IEnumerable<string> GetFiles(string path)
        {
            // An empty path yields no files, which later makes ReadSchema throw for missing
            // definition files.
            if (string.IsNullOrEmpty(path)) return new string[] { };
            // The comparison is case-insensitive and also matches https URLs.
            if (path.ToUpper().StartsWith("HTTP")) return braraVia.Common.Network.GetFiles(path, path.Contains("6.1") ? definitionFilesPattern61 : definitionFilesPattern);
            // '/' is converted to the platform separator so URL-style local paths work as
            // directory paths.
            string[] strFiles = System.IO.Directory.GetFiles(path.Replace('/', System.IO.Path.DirectorySeparatorChar), "*.xml", System.IO.SearchOption.TopDirectoryOnly);
            return strFiles;
        }

        /// <summary>
        /// Builds the in-memory model in this order: enumerations first, then feature types and
        /// properties from each schema part, then references, then descriptions and domains from
        /// the definition files. Domains are resolved by enumeration name, so every enumeration
        /// must exist before the definition files are read. Requires GetSchemaFiles to have filled
        /// both file lists.
        /// </summary>
        public void ReadSchema()
        {
            if (schemafiles.Count == 0) throw new ArgumentOutOfRangeException("schemafiles", "no schemafiles defined");
            if (definitionfiles.Count == 0) throw new ArgumentOutOfRangeException("definitionfiles", "no definitionfiles defined");
            // ResetId is called on every model type before any object is created in this run.
            Enumeration.ResetId();
            EnumerationItem.ResetId();
            FeatureType.ResetId();
            FeatureAttribute.ResetId();
            Plan.ResetId();

            // Boolean comes first; enumerations read later are added after it.
            enumerations.Add(Enumeration.CreateBoolean());

            // alle Enumerations-Files (Wertelisten) reinreichen
            string[] strArray;
            // EnumerationsUrl, enforced non-empty by GetSchemaFiles, is either a folder or listing
            // of many files, or one single XML file when it ends in .xml, in any case.
            if (!EnumerationsUrl.ToUpper().EndsWith(".XML"))
            {
                // Unlike GetFiles, this test is case-sensitive and only matches a lowercase "http"
                // prefix.
                if (EnumerationsUrl.StartsWith("http"))
                {
                    strArray = braraVia.Common.Network.GetFiles(EnumerationsUrl, enumerationFilesPattern61).ToArray();
                }
                else
                {
                    strArray = System.IO.Directory.GetFiles(EnumerationsUrl, "*.xml");
                }

                // Each file may hold several Dictionary elements; every one becomes its own
                // enumeration.
                foreach (string f in strArray)
                {
                    using (XmlReader reader = XmlReader.Create(f))
                    {
                        Progress(f);
                        XDocument doc = XDocument.Load(reader);
                        XNamespace ns = doc.Root.Name.Namespace;

                        foreach (XElement el in doc.Descendants(ns + "Dictionary"))
                        {
                            enumerations.Add(Enumeration.CreateInternal(el));
                        }
                    }
                }
            }
            else
            {
                // GIG Dateien werden als eine CDA-Datei geliefert.
                strArray = new string[] { EnumerationsUrl };
                // In the single-file form, each dictionaryEntry's DefinitionCollection child
                // becomes an enumeration.
                using (XmlReader reader = XmlReader.Create(strArray[0]))
                {
                    Progress(EnumerationsUrl);
                    XDocument doc = XDocument.Load(reader);
                    XNamespace ns = doc.Root.Name.Namespace;

                    // Wertelisten
                    foreach (XElement el in doc.Root.Descendants(ns + "dictionaryEntry").Select(i => i.Element(ns + "DefinitionCollection")))
                    {
                        enumerations.Add(Enumeration.CreateInternal(el));
                    }
                }
            }

            // alle Schema-Files (wegen dem Typen) reinreichen
            foreach (var f in schemafiles)
            {
                // Parts are read one at a time, and each part's element declarations are processed
                // before its complexTypes. A complexType can therefore only match a feature type
                // declared in the same or an earlier part.
                using (XmlReader reader = XmlReader.Create(f))
                {
                    Progress(f);
                    XDocument doc = XDocument.Load(reader);
                    XNamespace ns = doc.Root.Name.Namespace;
                    XNamespace gml = doc.Root.GetNamespaceOfPrefix("gml");

                    // Wertelisten
                    foreach (XElement el in doc.Root.Elements(ns + "simpleType"
                        ))
                    {
                        // simpleTypes are only added under names not yet taken, so enumerations
                        // read from dictionary files take precedence.
                        if (!enumerations.Contains(el.Attribute("name")?.Value)) enumerations.Add(Enumeration.CreateInternal(el));
                    }

                    // Objekte
                    foreach (XElement el in doc.Root.Elements(ns + "element"))
                    {
                        // Placeholder elements whose names start with _GenericApplicationProperty
                        // are not feature types.
                        string strName = el.Attribute("name").Value;
                        if (!strName.StartsWith("_GenericApplicationProperty"))
                        {
                            string strType = el.Attribute("type").Value;
                            XAttribute xAbstract = el.Attribute("abstract");
                            XAttribute xSubstitutionGroup = el.Attribute("substitutionGroup");
                            // The abstract flag is true only for the exact text "true"; a missing
                            // substitutionGroup passes null.
                            FeatureType ftype = featuretypes.Add(strName, strType, xSubstitutionGroup?.Value, xAbstract != null && xAbstract.Value == "true");

                            IEnumerable<XElement> annotationM = el.Elements(ns + "annotation");
                            foreach (XElement element in annotationM)
                            {
                                IEnumerable<XElement> elementDocumentation = element.Elements(ns + "documentation");
                                if (elementDocumentation != null)
                                {
                                    XElement firstElement = elementDocumentation.FirstOrDefault();
                                    if (firstElement != null)
                                    {
                                        ftype.Description = firstElement.Value.ToString();
                                    }
                                }
                            }
                        }
                    }
                    // Attribute, also alle Eigenschaften aller Features
                    foreach (XElement el in doc.Root.Elements(ns + "complexType"))
                    {
                        // The complexType is linked to its feature through the type name the
                        // element declaration referenced. Complex types with no matching feature
                        // are skipped.
                        string name = el.Attribute("name").Value;
                        FeatureType ftype = featuretypes.Find(t => t.LocalTypeName == name);
                        if (ftype != null)
                        {
                            // A non-empty complexType documentation overrides the description
                            // taken from the element declaration.
                            XElement xAnnot = el.Element(ns + "annotation");
                            if (xAnnot != null)
                            {
                                XElement xDoc = xAnnot.Element(ns + "documentation");
                                if (xDoc != null)
                                {
                                    if (!string.IsNullOrEmpty(xDoc.Value)) ftype.Description = xDoc.Value;
                                }
                            }
                            // Properties come from a direct sequence. If there is none, or adding
                            // a property failed, the sequence inside complexContent/extension is
                            // tried instead.
                            if (!AddSequenceProperties(ftype, el, ref ns))
                            {
                                XElement xCompCont = el.Element(ns + "complexContent");
                                if (xCompCont != null)
                                {
                                    XElement xExtension = xCompCont.Element(ns + "extension");
                                    if (xExtension != null) AddSequenceProperties(ftype, xExtension, ref ns);
                                }
                            }
                        }
                    }
                }
            }

            // References are resolved only after every schema part is read, since a property may
            // name a type from a later part.
            if (featuretypes.Count > 0) featuretypes.SetReferences();
            if (enumerations.Count > 0) enumerations.CheckStyleSheet();

            // Definition files add descriptions and domains to properties that already exist; they
            // never create features or properties.
            foreach (var f in definitionfiles)
            {

                using (XmlReader reader = XmlReader.Create(f))
                {
                    Progress(f);
                    XDocument doc = XDocument.Load(reader);
                    XNamespace gml = doc.Root.GetNamespaceOfPrefix("gml");
                    XNamespace def = doc.Root.GetNamespaceOfPrefix("def");
                    // The feature name is the last ':'-separated segment of gml:name, so
                    // "xplan:BP_Plan" gives "BP_Plan". A file naming an unknown feature is skipped
                    // without a message.
                    string fname = doc.Root.Element(gml + "name").Value.Split(':').Last();
                    FeatureType ftype = featuretypes.Where(f2 => f2.Name == fname).FirstOrDefault();
                    if (ftype != null)
                      
                    {
                        // Only the feature's own Properties are searched; a missing property is
                        // reported and skipped.
                        foreach (XElement el in doc.Root.Elements(gml + "dictionaryEntry"))
                        {
                            XElement xPropDef = el.Element(def + "PropertyDefinition");
                            string pname = xPropDef.Element(gml + "name").Value.Split(':').Last();
                            FeatureAttribute fattr = ftype.Properties.Where(p => p.Name == pname).FirstOrDefault();
                            if (fattr == null)
                            {
                                Progress("Property nicht gefunden: " + pname + " in " + fname + "@" + f);
                            }
                            else
                            {

                                XElement xDesc = xPropDef.Element(gml + "description");
                                if (xDesc != null) fattr.Description = xDesc.Value;

                                // Domain-typed properties that are not references get their value
                                // list by exact name from valueTypeName. If none matches, the
                                // exception aborts the whole read.
                                if (fattr.Type == XFeatureAttributeType.Domain && fattr.ReferenceType == null)
                                {
                                    XElement xValType = xPropDef.Element(def + "valueTypeName");
                                    string valName = xValType.Value;
                                    fattr.Domain = enumerations.Where(e => e.Name == valName).FirstOrDefault();
                                    if (fattr.Domain == null) throw new Exception("Werteliste nicht gefunden: " + valName + " bei " + pname + " in " + fname + "@" + f);
                                }
                            }
                        }
                    }
                }
            }
        }

        public void WriteSchema()
        {
            if (string.IsNullOrEmpty(sourcedb)) throw new ArgumentNullException("sourcedb", "sourcedb not defined");
            if (!System.IO.File.Exists(sourcedb)) throw new System.IO.FileNotFoundException("sourcedb not found", sourcedb);
            // TargetDatabasefile is null until GetSchemaFiles has set Version. The copy below
            // overwrites any existing target, and that copy stays on disk even if a later step
            // fails.
            if (string.IsNullOrEmpty(TargetDatabasefile)) throw new ArgumentNullException("TargetDatabasefile", "Zieldatenbank nicht definiert, Schema schon eingelesen und Version schon bestimmt?");

            // Datenbank so wie sie ist kopieren (Tabellen für Pläne + Konvertierung)
            System.IO.File.Copy(SourceDatabasefile, TargetDatabasefile, true);

            // Fehlermeldung
            string strMsg = null;
            // All schema writes share one transaction; an exception before Commit leaves the
            // copied tables as they came from the source.
            using (SQLiteConnection oConn = SQLite.Open(TargetDatabasefile))
            {

                oConn.Open();
                try
                {
                    using (SQLiteTransaction oTA = oConn.BeginTransaction())
                    {
                        // alle Schema-Tabellen leeren
                        StringBuilder strSQL = new StringBuilder();
                        // All 12 schema tables are emptied, and their sqlite_sequence rows are
                        // deleted so AUTOINCREMENT ids start again at 1.
                        strSQL.AppendLine("pragma auto_vacuum=1; ");
                        foreach (string tname in new string[] { "CONV_PLANART", "DEF_OBJNAME", "DEF_OBJREFS", "DEF_OBJREFS_ALL", "DEF_ATTLIST", "DEF_ATTVALUE", "DEF_ATTNAME", "DEF_ATTSTRUC", "CONV_CASES", "CONV_ATTRIBS", "CONV_EXPORT", "CONV_IMPORT" })
                        {
                            strSQL.AppendLine("delete from " + tname + "; ");
                            strSQL.AppendLine("delete from sqlite_sequence where name='" + tname + "'; ");
                        }

                        // Every conv_version row gets the new version data.
                        strSQL.AppendLine("update conv_version set version=@version, version_name=@versionName, namespace=@namespace, schema_location=@schemaLocation; ");

                        using (SQLiteCommand dbCmd = new SQLiteCommand(strSQL.ToString(), oConn))
                        {
                            dbCmd.Parameters.AddWithValue("@version", VersionValue);
                            // Example: VersionValue 6.1 formats as "6.10", or "6,10" under a
                            // comma-decimal culture, and the Replace makes it "6.10" in both
                            // cases.
                            dbCmd.Parameters.AddWithValue("@versionName", VersionValue.ToString("F2").Replace(',', '.'));
                            dbCmd.Parameters.AddWithValue("@namespace", TargetNamespace ?? string.Empty);
                            dbCmd.Parameters.AddWithValue("@schemaLocation", ScProduct.GetUserSettingAsString("SCHEMAGENERATOR", "URLSCHEMAFILE") ?? string.Empty);
                            dbCmd.ExecuteNonQuery();
                        }

                        // One adapter and one DataSet are shared by reference through all writers;
                        // each table name can be added to the DataSet only once.
                        SQLiteDataAdapter oAdp = new SQLiteDataAdapter();
                        DataSet oSet = new DataSet();

                        // Enumerations are written before feature types; the feature types refer
                        // to enumeration items.
                        enumerations.WriteToDatabase(oConn, ref oAdp, ref oSet);

                        featuretypes.WriteToDatabase(oConn, ref oAdp, ref oSet);



                        if (ImportCases)
                        {
                            // Cases are created before the four scripts, which work on the
                            // conv_cases rows just inserted, all inside the same transaction.
                            CreateXCases(oConn, ref oAdp, ref oSet);

                            // fehlende throughMandatory-Features
                            using (SQLiteCommand dbCmd = new SQLiteCommand(ResourceHelper.GetSQL("InsertMissingFeatureCases"), oConn))
                            {
                                // Adds cases for features that have none yet.
                                dbCmd.ExecuteNonQuery();
                            }
                            // Mandatory-Attribute
                            using (SQLiteCommand dbCmd = new SQLiteCommand(ResourceHelper.GetSQL("InsertMandatoryAttributes"), oConn))
                            {
                                // Adds each case's mandatory attributes.
                                dbCmd.ExecuteNonQuery();
                            }

                            // ggf. Nummerierung der Fälle, Exist-Flags, Planvariablen
                            using (SQLiteCommand dbCmd = new SQLiteCommand(ResourceHelper.GetSQL("InsertClosingAttributes"), oConn))
                            {
                                // Adds closing attributes to the cases.
                                dbCmd.ExecuteNonQuery();
                            }
                            // Presentastion-Topologie in Sichtbarkeit umwandeln
                            using (SQLiteCommand dbCmd = new SQLiteCommand(ResourceHelper.GetSQL("SetPresentationObjectTopology"), oConn))
                            {
                                // Turns the presentation objects' topology into visibility.
                                dbCmd.ExecuteNonQuery();
                            }
                        }
                        // Nothing reaches the target file before this commit.
                        oTA.Commit();
                    }
                    // The connection is closed before Vacuum, which works on the file path itself.
                    oConn.Close();
                    // VACUUM rebuilds the file; on an existing database, a change of auto_vacuum
                    // mode only takes effect after it.
                    ADO.SQLite.Vacuum(TargetDatabasefile, ref strMsg);
                }
                catch (Exception ex)
                {
                    // Disposing the uncommitted transaction rolls it back, so the target keeps the
                    // copied source content.
                    oConn.Close();
                    throw new Exception("Fehler beim Schreiben in die Datenbank", ex);
                }
            }
            // Runs only after a successful write, so a newly written target can be picked up.
            SchemaVersion.ReadSchemasFromDataDir();
        }

        /// <summary>
        /// neue Fälle anlegen, es werden aber die Daten aus der alten Schemadatenbank herangezogen
        /// </summary>
        private void CreateXCases(SQLiteConnection oConn, ref SQLiteDataAdapter oAdp, ref DataSet oSet)
        {
            // Alte Fälle aus der Quelldatenbank holen
            using (SQLiteConnection oConnSource = SQLite.Open(SourceDatabasefile))
            {
                // Cases, attributes and exchange rules are read from the source database and
                // inserted into the target through the shared adapter and DataSet. A case is kept
                // only if its feature exists in the new schema, directly or through
                // FeatureMapping.
                oConnSource.Open();

                // Maps an old case id to its new sequential number j; the exchange rules use it to
                // drop rules whose case was not carried over.
                Dictionary<int, int> dicCases = new Dictionary<int, int>();
                List<XCase> cases = new List<XCase>();
                Enumeration es = enumerations.StyleSheet;
                // Pairs of {old id, sequential number}; written rows look up old ids here, so the
                // target keeps the source case ids.
                List<int[]> dicCaseIdAlt = new List<int[]>();
                using (SQLiteCommand dbCmd = oConnSource.CreateCommand())
                {
                    // Column order used below: 0 id, 1 feature name, 2 PPO attribute name, 3 style
                    // name, 4 topology, 5 description, 6 parent id.
                    dbCmd.CommandText = ResourceHelper.GetSQL("GetCasesForNewSchema");
                    // gelöschte Fälle übernehmen wir nicht
                    using (SQLiteDataReader dbRead = dbCmd.ExecuteReader())
                    {
                        if (dbRead != null && dbRead.HasRows)
                        {


                            // j counts accepted cases only, so new numbers run 1, 2, 3 without
                            // gaps from skipped rows.
                            int j = 0;
                            while (dbRead.Read())
                            {
                                int caseIdAlt = dbRead.GetInt32(0);
                                // The pair is recorded with j + 1 before it is known whether the
                                // row will be accepted.
                                dicCaseIdAlt.Add(new int[] { caseIdAlt, j + 1 });
                                string objname = null;
                                string ppoatt = null;
                                string style = null;
                                string desc = null;
                                int topol = 0;
                                int parent_id = 0;
                                // NULL columns leave the defaults: null strings, topology 0 and
                                // parent 0.
                                if (!dbRead.IsDBNull(1)) objname = dbRead.GetString(1);
                                if (!dbRead.IsDBNull(2)) ppoatt = dbRead.GetString(2);
                                if (!dbRead.IsDBNull(3)) style = dbRead.GetString(3);
                                if (!dbRead.IsDBNull(4)) topol = dbRead.GetInt32(4);
                                if (!dbRead.IsDBNull(5)) desc = dbRead.GetString(5);
                                if (!dbRead.IsDBNull(6)) parent_id = dbRead.GetInt32(6);
                                GeometryType geotyp = topol.ToGeometryType();
                                if (!string.IsNullOrEmpty(objname))
                                {
                                    FeatureType ftype = null;
                                    if (featuretypes.Contains(objname)) ftype = featuretypes[objname];
                                    // ggf. umbenannt in diesem Schema
                                    else if (FeatureMapping.Any(m => m.OldName.ToUpper() == objname.ToUpper()))
                                    {
                                        // Renamings match case-insensitively. The mapped name is
                                        // used only if it exists in the new schema.
                                        FeatureTypeMapping mapping = FeatureMapping.Find(m => m.OldName.ToUpper() == objname.ToUpper());
                                        if (featuretypes.Contains(mapping.NewName)) ftype = featuretypes[mapping.NewName]; 
                                    }
                                    // Rows with an empty feature name are passed over silently;
                                    // only unknown features are reported.
                                    if (ftype == null)
                                    {
                                        Progress("Fall-ID (alt) " + caseIdAlt + " für Objekt " + objname + " übersprungen: Objekt in diesem Schema nicht mehr definiert.");
                                        continue;
                                    }

                                    // A case without attribute rows keeps this empty collection.
                                    XCaseAttributes atts = new XCaseAttributes();
                                    using (SQLiteCommand dbCmdAtt = oConnSource.CreateCommand())
                                    {

                                        // The old case id is an int, so appending it to the SQL
                                        // text yields a plain number.
                                        dbCmdAtt.CommandText = ResourceHelper.GetSQL("GetCaseAtts") + " where case_id=" + caseIdAlt.ToString();
                                        using (SQLiteDataReader dbReadAtt = dbCmdAtt.ExecuteReader())
                                        {
                                            if (dbReadAtt != null && dbReadAtt.HasRows)
                                            {
                                                atts = new XCaseAttributes(dbReadAtt);
                                            }
                                        }
                                    }
                                    // Counted only after the feature is confirmed, so j is this
                                    // case's 1-based number among accepted cases.
                                    j++;
                                    // Attribut-IDs herausfinden
                                    if (atts.Count > 0)
                                    {
                                        // ToList iterates a copy; only name, id and value id of
                                        // each attribute are changed.
                                        foreach (XCaseAttribute att in atts.ToList())
                                        {
                                            FeatureAttribute fa = ftype.AllProperties[att.Name];
                                            // When the name is unknown, PropertyMapping is
                                            // consulted for this feature, comparing
                                            // case-insensitively.
                                            if (fa == null && PropertyMapping.Any(m => m.FeatureType.ToUpper() == ftype.Name.ToUpper() && att.Name.ToUpper() == m.OldName.ToUpper()))
                                            {
                                                FeatureAttributeMapping mapping = PropertyMapping.Find(m => m.FeatureType.ToUpper() == ftype.Name.ToUpper() && att.Name.ToUpper() == m.OldName.ToUpper());
                                                fa = ftype.AllProperties[mapping.NewName]; 
                                            }
                                            if (fa != null)
                                            {
                                                // Storing the current name makes a renamed attribute
                                                // carry its new name in the case.
                                                att.Name = fa.Name;
                                                att.NameId = fa.Id;
                                                if (fa.Domain != null)
                                                {
                                                    // The stored value is matched to an item of the
                                                    // property's value list; no match leaves ValueId
                                                    // unset.
                                                    EnumerationItem ei = fa.Domain.Items[att.Value];
                                                    if (ei != null) att.ValueId = ei.Id;
                                                }
                                            }
                                            else
                                            {
                                                // Unresolved attributes stay in the case but are not
                                                // written, since only those with NameId > 0 are
                                                // inserted.
                                                Progress("Fall-ID (neu) " + j + " (" + ftype.Name + "): Attribut nicht gefunden: " + att.Name + " -> " + att.Value);
                                            }
                                        };
                                    }
                                    // Without a stored description, the feature name serves as the
                                    // case name.
                                    if (string.IsNullOrEmpty(desc)) desc = ftype.Name;
                                    XFeature f = new XFeature(Schema, ftype.Id, ftype.Name, geotyp, null, string.Empty);
                                    // The old parent id is kept unchanged, which fits because case
                                    // ids are taken over from the source.
                                    XCase xcase = new XCase(j, desc, geotyp, f, atts) { GroupId = parent_id };

                                    // PPO-Attribut etc.
                                    if (!string.IsNullOrEmpty(ppoatt))
                                    {
                                        // The PPO attribute is looked up by its stored name only;
                                        // PropertyMapping is not applied here.
                                        FeatureAttribute faPPO = ftype.AllProperties[ppoatt];
                                        if (faPPO != null)
                                        {
                                            xcase.PPOAttName = ppoatt;
                                            xcase.PPOAttId = faPPO.Id;
                                        }
                                    }
                                    // The style name is stored only when a StyleSheet enumeration
                                    // exists. Its id is set only if the name is one of that
                                    // enumeration's items.
                                    if (!string.IsNullOrEmpty(style))
                                    {
                                        if (es != null)
                                        {
                                            xcase.StyleSheetName = style;
                                            EnumerationItem ei = es.Items[style];
                                            if (ei != null) xcase.StyleSheetId = ei.Id;
                                        }
                                    }
                                    cases.Add(xcase);
                                    // Dictionary.Add throws if the same old id comes twice.
                                    dicCases.Add(caseIdAlt, j);
                                }
                            }
                        }
                    }


                    if (cases.Count > 0)
                    {
                        // WriteSchema emptied both tables earlier, so Fill only supplies the
                        // column layout for the new rows.
                        DataTable oTbl = oSet.Tables.Add("CONV_CASES");
                        DataTable oTblAtts = oSet.Tables.Add("CONV_ATTRIBS");
                        // Neue Fälle
                        oAdp.SelectCommand = new SQLiteCommand("select id, obj_id, obj_ppoattid, obj_ppostyle, obj_topol, obj_desc, parent_id from conv_cases", oConn);
                        oAdp.Fill(oSet, "CONV_CASES");
                        // bzw. alle
                        SQLiteCommand selCmd = new SQLiteCommand("select id, att_id, att_valid, att_value, case_id from conv_attribs", oConn);
                        // SelectCommand is pointed at conv_attribs so that Fill loads that table's
                        // columns.
                        oAdp.SelectCommand = selCmd;
                        oAdp.Fill(oSet, "CONV_ATTRIBS");


                        foreach (XCase xcase in cases)
                        {
                            DataRow dr = oTbl.NewRow();
                            // ID comes from dicCaseIdAlt, so the case is written with a source id
                            // rather than its sequential number.
                            dr["ID"] = dicCaseIdAlt.Where(IntArr => IntArr[1] == xcase.Id).First()[0];
                            dr["OBJ_ID"] = xcase.Feature.Id;
                            dr["OBJ_DESC"] = xcase.Name;
                            dr["OBJ_TOPOL"] = (int)xcase.GeometryType;
                            // Zero values mean not set and leave the column NULL.
                            if (xcase.PPOAttId > 0) dr["OBJ_PPOATTID"] = xcase.PPOAttId;
                            if (xcase.StyleSheetId > 0) dr["OBJ_PPOSTYLE"] = xcase.StyleSheetId;
                            if (xcase.GroupId > 0) dr["PARENT_ID"] = xcase.GroupId;
                            oTbl.Rows.Add(dr);

                            foreach (XCaseAttribute a in xcase.Attributes)
                            {
                                // Attributes without a resolved property id are left out.
                                if (a.NameId > 0)
                                {
                                    DataRow drAtt = oTblAtts.NewRow();
                                    drAtt["ATT_ID"] = a.NameId;
                                    if (a.ValueId > 0) drAtt["ATT_VALID"] = a.ValueId;
                                    if (!string.IsNullOrEmpty(a.Value)) drAtt["ATT_VALUE"] = a.Value;
                                    drAtt["CASE_ID"] = dr["ID"];
                                    oTblAtts.Rows.Add(drAtt);
                                }
                            }

                        }

                        // Cases get a dedicated insert command from ADO.SQLite; attributes below
                        // use a command builder instead.
                        oAdp.InsertCommand = ADO.SQLite.CreateInsertCommand(oConn, oTbl);
                        oAdp.Update(oSet, "CONV_CASES");

                        // The builder derives its insert from the adapter's current select
                        // command, so that command must again target conv_attribs.
                        oAdp.SelectCommand = selCmd;
                        using (SQLiteCommandBuilder oBld = new SQLiteCommandBuilder(oAdp))
                        {
                            oAdp.InsertCommand = oBld.GetInsertCommand();
                            oAdp.Update(oSet, "CONV_ATTRIBS");
                        }
                    }


                    // One collection serves both rule tables; it is cleared before the import
                    // rules are read.
                    XExchanges xexs = new XExchanges();
                    // Exportregeln
                    if (ImportExporttable)
                    {
                        // Reuses the source command; columns: 0 id, 1 case id, 2 SC_PROF, 3 code,
                        // 4 text.
                        dbCmd.CommandText = ResourceHelper.GetSQL("GetExportTable");
                        using (SQLiteDataReader dbRead = dbCmd.ExecuteReader())
                        {
                            if (dbRead.HasRows)
                                while (dbRead.Read())
                                {
                                    int id = 0;
                                    int case_id = 0;
                                    string code = null;
                                    string text = null;

                                    string SC_PROF = null;
                                    if (!dbRead.IsDBNull(0)) id = dbRead.GetInt32(0);
                                    if (!dbRead.IsDBNull(1))
                                    {
                                        case_id = dbRead.GetInt32(1);
                                        // The old case id becomes the new sequential number. Rules
                                        // for cases that were not carried over get 0 and are
                                        // dropped below.
                                        if (dicCases.ContainsKey(case_id)) case_id = dicCases[case_id];
                                        else case_id = 0;
                                    }
                                    if (!dbRead.IsDBNull(2)) SC_PROF = dbRead.GetString(2);
                                    if (!dbRead.IsDBNull(3)) code = dbRead.GetString(3);
                                    if (!dbRead.IsDBNull(4)) text = dbRead.GetString(4);
                                    if (case_id > 0)
                                    {
                                        xexs.Add(new XExchange(id, case_id, SC_PROF, code, text));
                                    }
                                }
                        }
                        // wichtig: aufgrund eines Bugs in der C#-Version der SC_PROF können hier Datensätze mehrfach rein gekommen sein.
                        //    Das wird hier noch raus gefiltert.
                        if (xexs.Count > 0)
                        {
                            // Removes repeated export rules before the rows are built.
                            xexs.RemoveDoublesForExportTable();

                            DataTable oTbl = oSet.Tables.Add("CONV_EXPORT");
                            oAdp.SelectCommand = new SQLiteCommand(ResourceHelper.GetSQL("GetExportTable"), oConn);
                            // The target table was emptied in WriteSchema, so this only loads its
                            // column layout.
                            oAdp.Fill(oSet, "CONV_EXPORT");
                            foreach (XExchange xex in xexs)
                            {
                                DataRow dr = oTbl.NewRow();
                                dr["SC_CODE"] = xex.Code.Code;
                                dr["SC_PROF"] = xex.Code.Prof;
                                // The sequential number is turned back into an old id, matching
                                // the ids written to CONV_CASES.
                                dr["CASE_ID"] = dicCaseIdAlt.Where(IntArr => IntArr[1] == xex.Case.Id).First()[0];
                                if (!string.IsNullOrEmpty(xex.Text)) dr["SC_TEXT"] = xex.Text;
                                oTbl.Rows.Add(dr);
                            }
                            // The builder uses the GetExportTable select set just above to derive
                            // the insert.
                            using (SQLiteCommandBuilder oBld = new SQLiteCommandBuilder(oAdp))
                            {
                                oAdp.InsertCommand = oBld.GetInsertCommand();
                                oAdp.Update(oSet, "CONV_EXPORT");
                            }
                        }
                    }

                    // Importregeln
                    if (ImportImporttable)
                    {

                        // Export rules are discarded here so they do not reach the import table.
                        xexs.Clear();
                        // Columns: 0 id, 1 import schema id, 2 case id, 3 SC_PROF, 4 code, 5 text.
                        dbCmd.CommandText = ResourceHelper.GetSQL("GetImportTable");
                        using (SQLiteDataReader dbRead = dbCmd.ExecuteReader())
                        {
                            if (dbRead.HasRows)
                                while (dbRead.Read())
                                {
                                    int id = 0;
                                    int case_id = 0;
                                    int schema_id = 0;
                                    string code = null;
                                    string text = null;
                                    string SC_PROF = null;
                                    if (!dbRead.IsDBNull(0)) id = dbRead.GetInt32(0);
                                    if (!dbRead.IsDBNull(1)) schema_id = dbRead.GetInt32(1);
                                    if (!dbRead.IsDBNull(2))
                                    {
                                        case_id = dbRead.GetInt32(2);
                                        if (dicCases.ContainsKey(case_id)) case_id = dicCases[case_id];
                                        else case_id = 0;
                                    }
                                    if (!dbRead.IsDBNull(3)) SC_PROF = dbRead.GetString(3);

                                    if (!dbRead.IsDBNull(4)) code = dbRead.GetString(4);
                                    if (!dbRead.IsDBNull(5)) text = dbRead.GetString(5);
                                    // Import rules need both a schema and a carried-over case;
                                    // rows missing either are dropped.
                                    if (schema_id > 0 && case_id > 0)
                                    {
                                        xexs.Add(new XExchange(id, schema_id, case_id, SC_PROF, code, text));
                                    }
                                }
                        }
                        // wichtig: aufgrund eines Bugs in der C#-Version der SC_PROF können hier Datensätze mehrfach rein gekommen sein.
                        //    Das wird hier noch raus gefiltert.
                        if (xexs.Count > 0)
                        {
                            // Removes repeated import rules in the same way as the export side.
                            xexs.RemoveDoublesForImportTable();

                            DataTable oTbl = oSet.Tables.Add("CONV_IMPORT");
                            oAdp.SelectCommand = new SQLiteCommand(ResourceHelper.GetSQL("GetImportTable"), oConn);
                            oAdp.Fill(oSet, "CONV_IMPORT");
                            foreach (XExchange xex in xexs)
                            {
                                DataRow dr = oTbl.NewRow();
                                dr["SC_CODE"] = xex.Code.Code;
                                dr["SC_PROF"] = xex.Code.Prof;
                                dr["SCHEMA_ID"] = xex.ImportSchema.Id;
                                // As for export, the stored case id is the source id looked up
                                // from the sequential number.
                                dr["CASE_ID"] = dicCaseIdAlt.Where(IntArr => IntArr[1] == xex.Case.Id).First()[0];
                                if (!string.IsNullOrEmpty(xex.Text)) dr["SC_TEXT"] = xex.Text;
                                oTbl.Rows.Add(dr);
                            }
                            using (SQLiteCommandBuilder oBld = new SQLiteCommandBuilder(oAdp))
                            {
                                oAdp.InsertCommand = oBld.GetInsertCommand();
                                oAdp.Update(oSet, "CONV_IMPORT");
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Appends one line per call to SchemaReader.LOG in the DBK directory; the file is opened
        /// and closed for each message.
        /// </summary>
        private void Log(string message)
        {
            // Debugging-Nachrichten
            string strFile = System.IO.Path.Combine(ScProduct.GetDir("DBK"), "SchemaReader.LOG");
            // Append mode creates the file when it does not exist yet.
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(strFile, true))
            {
                sw.WriteLine(message);
            }
        }

        private void LogCaseCount(SQLiteConnection oConn, string Position)
        {
            using (SQLiteCommand dbCmd = new SQLiteCommand(oConn))
            {
                dbCmd.CommandText = "select count(*) from conv_cases";
                using (SQLiteDataReader dbRead = dbCmd.ExecuteReader())
                {
                    dbRead.Read();
                }
            }
        }

        /// <summary>
        /// Adds one property for each named element child of the sequence directly under the given
        /// element. Returns false when there is no sequence or a property cannot be built, and
        /// ReadSchema then tries the complexContent extension.
        /// </summary>
        private bool AddSequenceProperties(FeatureType ftype, XElement extension, ref XNamespace ns)
        {
            // Only a direct child sequence counts; deeper nesting is not searched.
            XElement xSeq = extension.Element(ns + "sequence");
            if (xSeq != null)
            {
                foreach (XElement el in xSeq.Elements())
                {
                    // Other children, such as any or choice, are passed over.
                    if (el.Name.LocalName == "element")
                    {
                        XAttribute xa = el.Attribute("name");
                        if (xa != null)
                        {
                            try
                            {
                                // The new property gets access to all feature types and
                                // enumerations read so far.
                                ftype.Properties.Add(new FeatureAttribute(ftype, xa.Value, el, featuretypes, enumerations));
                            }
                            catch
                            {
                                // A construction error is swallowed; properties added earlier in
                                // this sequence stay on the feature.
                                return false;
                            }
                        }
                    }
                }
                // An empty sequence also counts as success, so no extension fallback happens.
                return true;
            }
            else return false;
        }

    }
}
