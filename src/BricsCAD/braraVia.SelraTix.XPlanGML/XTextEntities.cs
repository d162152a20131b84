using System;
using System.Collections.Generic;
using braraVia.AutoCAD;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using braraVia.SelraTix.XPlanGML;

namespace braraVia.SelraTix.XPlanGML
{
    /// <summary>
    /// Ein Liste von XTextEntity
    /// </summary>
    public class XTextEntities : List<XTextEntity>
    {
        /// <summary>
        /// ObjectId des Bauelements, dem die Texte zugeordnet sind
        /// </summary>
        public ObjectId ElementId { get; private set; }

        /// <summary>
        /// XPlanGML Planung, die die Elementattribut liefert
        /// </summary>
        public PlanType PlanType { get; private set; }

        /// <summary>
        /// XPlanGML Schema, das verwendet wird
        /// </summary>
        public SchemaVersion Schema { get; private set; }

        /// <summary>
        /// Die XPlanAR Feature-Klasse zum Texttyp
        /// </summary>
        public XFeature FeatureClass { get; private set; }

        /// <summary>
        /// XPlanGML Textgruppe
        /// </summary>
        public XTextType TextType { get; private set; }

        /// <summary>
        /// Der Konstruktor für eine neue Liste von Infotexten
        /// <param name="version">XPlanGML-Schemaversion</param>
        /// <param name="texttype">der Texttyp/XPlanGML-Textgruppe</param>
        /// <param name="plan">Art der Planung (0: Bebauungsplan, 1: Landschaftsplan, 2: Sonstiger Plan; gilt seit XPlanGML 5.0)</param>
        /// </summary>
        public XTextEntities(SchemaVersion version = null, XTextType texttype = XTextType.Textabschnitte, PlanType plan = 0)
        {
            // Settings are read even when both version and plan are given, so a current drawing
            // must be available.
            var settings = Settings.FromDrawing();

            TextType = texttype;
            Schema = version ?? settings.Version;
            // Before release 5 the plan type is forced to 0; from 5 on, 0 means "take the plan
            // type stored in the drawing settings", so 0 can never be passed explicitly to
            // override a non-zero drawing setting.
            if (Schema.Release < 5f)
                PlanType = 0;
            else if (Schema.Release >= 5f && plan == 0)
                PlanType = settings.PlanType;
            else
                PlanType = plan;

            var featurename = texttype != XTextType.Begruendungsabschnitte
                ? PlanType.GetKey() + "P_TextAbschnitt"
                : "XP_BegruendungAbschnitt";
            // From schema 6 on, all plan types share one text feature class, so any
            // "?P_TextAbschnitt" name collapses to "XP_TextAbschnitt" before lookup.
            if (Schema.Release >= 6f && featurename.EndsWith("P_TextAbschnitt"))
            {
                featurename = "XP_TextAbschnitt";
            }
            // Plan type key "SP" has no feature class of its own; its text sections live under
            // "SO_TextAbschnitt". This runs after the schema-6 rewrite, so it only applies below
            // release 6.
            if (featurename.ToUpper() == "SP_TEXTABSCHNITT")
            {
                featurename = "SO_TextAbschnitt";
            }
            FeatureClass = Schema.GetFeatureByName(featurename);
        }

        /// <summary>
        /// Fügt ein neuen Infotext in die Liste ein
        /// </summary>
        /// <returns>fertiger Infotext</returns>
        public XTextEntity AddNew()
        {
            var ti = new XTextEntity(Schema, FeatureClass);
            Add(ti);
            return ti;
        }

        /// <summary>
        /// Schreibt alle geänderten Texte in der Liste in die DWG
        /// </summary>
        /// <param name="trans"></param>
        public void Write(Transaction trans = null)
        {
            if (trans == null)
            {
                // Without a caller transaction the method reenters itself inside one started by
                // TransactionHelper.
                TransactionHelper.Run(delegate(Transaction oTrans) { Write(oTrans); });
                return;
            }

            var featurenamedic = XEntityExtension.GetFeatureClassDictionary(Docs.CurrentDb, trans, Schema,
                                                                        FeatureClass.Name, true);

            // Wenn das geklappt hat, ist das Dictionary vorhanden (wurde erzeugt, falls nötig)
            if (featurenamedic != null)
            {
                // Registers the application name before any text is written, since Write attaches
                // XData to each text dictionary.
                EED.RegApp("SelraTix_XP");

                var transids = new ObjectIdCollection();
                // Sub-dictionaries are keyed by 1-based list position ("1", "2", ...), which is
                // what ReadFromDwg parses back to restore order. Reordering the list therefore
                // rewrites entries whose position changed.
                for (var i = 1; i <= Count; i++)
                {
                    var ti = this[i - 1];
                    var subdicname = i.ToString();
                    var textdic = ExtDic.GetDictionary(featurenamedic, trans, subdicname, true);
                    // Wenn das Dictionary nicht das gleiche ist oder der Text geändert wurde:
                    if (textdic.ObjectId != ti.ObjectId || ti.Modified)
                        ti.Write(trans, textdic);
                    // Collects every dictionary that belongs to the current list; anything else
                    // under the feature class dictionary is removed below.
                    transids.Add(textdic.ObjectId);
                }

                // Alle Dictionaries, die keine entsprechenden Einträge in der Liste haben, löschen
                var staleids = new List<ObjectId>();
                foreach (DBDictionaryEntry dicEntry in featurenamedic)
                {
                    // Any entry not produced in this pass, including non-dictionary entries, is
                    // collected here and erased after the enumeration.
                    if (!transids.Contains(dicEntry.Value))
                        staleids.Add(dicEntry.Value);
                }
                foreach (var staleid in staleids)
                {
                    featurenamedic.Remove(staleid);
                    using (var textdic = trans.GetObject(staleid, OpenMode.ForWrite))
                    {
                        textdic.Erase();
                    }
                }
            }
        }

        /// <summary>
        /// Liest alle Texte aus der DWG in die gerade erstellte Liste ein
        /// </summary>
        /// <param name="db">Database</param>
        /// <param name="trans">aktuelle Transaction</param>
        /// <param name="version">XPlanGML-Version</param>
        /// <param name="texttype">XPlanGML-Texttyp</param>
        /// <param name="plan">Art der Planung (0: Bebauungsplan; 1: Landschaftsplan; 2: Sonstiger Plan)</param>
        /// <returns>Infotexte</returns>
        public static XTextEntities ReadFromDwg(Database db, Transaction trans, SchemaVersion version = null, XTextType texttype = XTextType.Textabschnitte, PlanType plan = 0)
        {
            var ti = new XTextEntities(version, texttype, plan);
            // Opened with create=false, so a drawing without this feature class yields an empty
            // list rather than a new dictionary.
            var texts = XEntityExtension.GetFeatureClassDictionary(db, trans, ti.Schema, ti.FeatureClass.Name, false);

            if (texts != null)
            {
                var items = new Dictionary<ObjectId, int>();
                foreach (DBDictionaryEntry dicEntry in texts)
                {
                    if (dicEntry.Value.ObjectClass.DxfName == "DICTIONARY")
                    {
                        // Keys must be integers; a non-numeric key throws here. Order is recorded
                        // for every dictionary entry, even if its text fails to load.
                        items.Add(dicEntry.Value, Int32.Parse(dicEntry.Key));
                        var ti1 = XTextEntity.ReadFromDwg(trans, dicEntry.Value, ti.Schema, ti.FeatureClass);
                        if (ti1 != null)
                            ti.Add(ti1);
                    }
                }
                // Enumeration order of the drawing dictionary is by key text ("10" before "2"), so
                // the list is sorted by the parsed number instead.
                ti.Sort(delegate(XTextEntity t1, XTextEntity t2)
                            {
                                return items[t1.ObjectId].CompareTo(items[t2.ObjectId]);
                            });
            }
            return ti;
        }
    }
}
