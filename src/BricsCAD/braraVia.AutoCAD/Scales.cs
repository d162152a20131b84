using System;
using System.Collections.Generic;
using Teigha.DatabaseServices;

namespace braraVia.AutoCAD
{
    /// <summary>Helperclass der AnnotationScales</summary>
    public class Scales : List<AnnotationScale>
    {
        /// <summary>
        /// The name of the context collection that holds the annotation scales.
        /// </summary>
        public const string CollectionName = "ACDB_ANNOTATIONSCALES";

        /// <summary>
        /// Collects every AnnotationScale in the database. Any failure leaves the list empty or
        /// partly filled without raising an error.
        /// </summary>
        public Scales(Database oDb)
        {
            try
            {
                //DB Object Context
                var oOCM = oDb.ObjectContextManager;

                if (oOCM != null)
                {
                    //Annotation Scale Collection
                    var oAnnoScales = oOCM.GetContextCollection(CollectionName);

                    if (oAnnoScales == null)
                        return;

                    //all Object in Collection
                    foreach (var ocTemp in oAnnoScales)
                        if (ocTemp is AnnotationScale)
                            Add((AnnotationScale)ocTemp);
                }
            }
            catch { }
        }

        /// <summary>berü¼hrt bzw. erstellt einen Eintrag in der Scales Collection der Datenbank</summary>
        /// <param name="oDb">Database in der die Scale sein bzw. hinzugefü¼gt werden soll</param>
        /// <param name="name">Name der Scale</param>
        /// <param name="psunits">Papieranteile, std 1</param>
        /// <param name="msunits">Modelanteile, 50 für 1:50</param>
        public static bool Add(Database oDb, string name, double psunits, double msunits)
        {
            // Returns true when the scale was updated or created. Any exception gives false.
            // Example: paper units 1 and drawing units 50 give 1:50.
            try
            {
                //DB Object Context
                var oOCM = oDb.ObjectContextManager;

                if (oOCM != null)
                {
                    //Annotation Scale Collection
                    var oAnnoScales = oOCM.GetContextCollection(CollectionName);

                    if (oAnnoScales == null)
                        return false;

                    //Bereits definiert? Werte trotzdem setzen
                    if (oAnnoScales.HasContext(name))
                    {
                        AnnotationScale pScale = oAnnoScales.GetContext(name) as AnnotationScale; 
                        pScale.PaperUnits = psunits;
                        pScale.DrawingUnits = msunits;
                        return true;
                    }

                    //create the new scale
                    if (!oAnnoScales.HasContext(name))
                    {
                        var mysca = new AnnotationScale();
                        mysca.Name = name;
                        mysca.PaperUnits = psunits;
                        mysca.DrawingUnits = msunits;
                        oAnnoScales.AddContext(mysca);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                string strError = ex.Message;
            }

            return false;
        }
    }
}
