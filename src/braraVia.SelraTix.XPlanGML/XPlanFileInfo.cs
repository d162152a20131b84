/*
 * Reads the summary of an XPlanGML file: schema version, plan type, plan feature name and the
 * plan's property values. FromFile creates the struct and fills it in one pass. Each check in
 * ReadFile stops at the first failure and leaves a German text in ErrorMessage, keeping what was
 * read so far. A file that cannot be opened throws out of FromFile.
 */
using System;
using braraVia.SelraTix.XPlanGML.Schema;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Schema;


namespace braraVia.SelraTix.XPlanGML
{
    public struct XPlanFileInfo
    {
        /// <summary>
        /// Created in the constructor; repeated property names are joined here instead of
        /// overwriting.
        /// </summary>
        Dictionary<string, string> properties;

        #region Propertys

        public string Filename { get; private set; }
        public SchemaVersion Schema { get; private set; }
        public PlanType PlanType { get; private set; }
        public string PlanName { get; private set; }
        public IDictionary<string, string> Properties { get { return this.properties; } }
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Depends only on file name and schema, so it is also true when reading failed after the
        /// schema step and ErrorMessage is set.
        /// </summary>
        public bool IsValid
        {
            get { return !String.IsNullOrEmpty(this.Filename) && this.Schema != null; }
        }

        #endregion

        #region Konstruktoren

        /// <summary>
        /// Assigning a new value to this first zeroes every field of the struct, then file name and
        /// dictionary are set.
        /// </summary>
        private XPlanFileInfo(String file)
        {
            this = new XPlanFileInfo();
            this.Filename = file;
            this.properties = new Dictionary<string, string>();
        }

        #endregion

        #region Methoden

        private void ReadFile()
        {
            XDocument doc = null;
            Double version;

            // Opening happens outside the try blocks, so a missing or locked file throws to the
            // caller; FileShare.ReadWrite lets others keep the file open for writing.
            using (var xmlFile = new FileStream(this.Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                try
                {
                    doc = XDocument.Load(xmlFile);
                }
                catch
                {
                    this.ErrorMessage = "Datei ist keine XML-Datei!";
                    return;
                }
                // Only an XPlanAuszug root is accepted; the namespace of that root carries the
                // schema version.
                if (doc.Root.Name.LocalName != "XPlanAuszug")
                {
                    this.ErrorMessage = "Datei ist kein XPlanAuszug!";
                    return;
                }
                try
                {
                    // The part after the XPlanGML namespace prefix gives the version, with slashes
                    // as dots; e.g. "5/4" becomes "5.4" and parses invariantly as 5.4 for
                    // SchemaVersion.Get.
                    string ns = doc.Root.Name.Namespace.NamespaceName.Substring("http://www.xplanung.de/xplangml/".Length).Replace('/', '.');
                    version = Double.Parse(ns, NumberStyles.Number, CultureInfo.InvariantCulture);
                    this.Schema = SchemaVersion.Get(version);
                }
                catch
                {
                    this.ErrorMessage = "Kann die XPlanGML-Schema-Version nicht auslesen!";
                    return;
                }
                try
                {
                    // The GML namespace is taken from the root's first child element and is used
                    // to find the featureMember elements.
                    XNamespace ns_gml = doc.Root.Elements().First().Name.Namespace;
                    // The plan is the first featureMember whose first child name ends in "_Plan";
                    // with none, no properties are read and ErrorMessage stays empty.
                    var member = doc.Root.Elements(ns_gml + "featureMember")
                        .Where(m => m.Elements().First().Name.LocalName.EndsWith("_Plan")).FirstOrDefault();
                    if (member != null)
                    {
                        member = member.Elements().First();
                        this.PlanName = member.Name.LocalName;
                        this.PlanType = PlanTypeExtension.GetPlanType(this.PlanName);
                        // The schema's feature definition provides the attributes that turn coded
                        // values into display text.
                        XFeature plan = this.Schema.GetFeatureByName(this.PlanName);
                        String name, value;
                        XFeatureAttribute attrib;
                        foreach (XElement prop in member.Elements())
                        {
                            // Empty elements are skipped; an element without a matching attribute
                            // keeps its raw text.
                            if (!String.IsNullOrEmpty(prop.Value))
                            {
                                name = prop.Name.LocalName;
                                attrib = plan.Attributes[name];
                                value = attrib != null ? attrib.GetDisplayValue(Schema, prop.Value) : prop.Value;
                                // A repeated property is appended, e.g. values "a" and "b" under
                                // one name give "a; b".
                                if (properties.ContainsKey(name))
                                {
                                    properties[name] = properties[name] + "; " + value;
                                }
                                else
                                    properties.Add(name, value);
                            }
                        }
                    }
                }
                catch
                {
                    this.ErrorMessage = "Kann die Planart nicht ermittelt oder es ist kein Planobjekt dabei!";
                    return;
                }
            }
        }

        #endregion

        #region Factorys

        /// <summary>
        /// ReadFile changes the local struct copy, which is then returned, so the result carries
        /// what was read or the error.
        /// </summary>
        public static XPlanFileInfo FromFile(String file)
        {
            var instance = new XPlanFileInfo(file);
            instance.ReadFile();
            return instance;
        }

        #endregion
    }
}
