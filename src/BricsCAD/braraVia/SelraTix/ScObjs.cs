/*
 * Collects SelraTix objects from a drawing into a list that is sorted by code and keeps a second
 * list of the distinct codes in use. FromDrawing selects every object matching a filter in the
 * given document and hands the ids to FromObjList, which builds one ScObj per id under a progress
 * meter and then keeps only valid objects. While reading, the shared ScObjData.UseList switch is
 * on, and afterwards the shared ScObjData.ReadedData values become the UsedCodes list. If
 * UsedCodes is empty when read, it is rebuilt from the items in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.SelraTix;

using Bricscad.ApplicationServices;
using Bricscad.EditorInput;

using braraVia.SelraTix.SymbolLib;

using Teigha.Geometry;
using Teigha.Runtime;
using Teigha.DatabaseServices;


namespace braraVia.SelraTix
{
    #region SelraTix-Objektsammelklasse
    /// <summary>
    /// Sammlung von SelraTix-Objekten.
    /// </summary>
    public class ScObjs : List<ScObj>
    {
        #region Erzeugen aus der Zeichnung

        /// <summary>
        /// Liefert die in der Zeichnung eingetragenen SelraTix-Objekte.
        /// </summary>
        /// <returns>SelraTix-Objekte in einem ScObjs-Container</returns>
        public static ScObjs FromDrawing()
        {
            return FromDrawing(Docs.CurrentDoc, Filter.AllScObjOfModelSpace);
        }

        /// <summary>
        /// Liefert die in der angegebenen Zeichnung eingetragenen SelraTix-Objekte.
        /// </summary>
        /// <param name="doc">Dokument, aus dem die Daten gelesen werden</param>
        /// <param name="filter">Bedingung zum Auswählen</param>
        /// <returns>SelraTix-Objekte in einem ScObjs-Container</returns>
        public static ScObjs FromDrawing(Document doc, TypedValue[] filter)
        {
            ObjectId[] nObjects = null;
            try
            {
                // SelectAll searches the whole drawing without user interaction; any error is
                // swallowed and leaves nObjects null, which yields an empty collection.
                PromptSelectionResult res = doc.Editor.SelectAll(new SelectionFilter(filter));
                if (res.Status == PromptStatus.OK)
                {
                    if (res.Value.Count > 0)
                        nObjects = res.Value.GetObjectIds();
                }
            }
            catch (System.Exception ex)
            {
                string strError = ex.Message;
            }
            // Invalid objects are removed only here; FromObjList itself keeps every object it
            // creates.
            return new ScObjs(FromObjList(nObjects).FindAll(oItem => oItem.IsValid));
        }

        /// <summary>
        /// Erzeugt aus einer Liste von Objekten eine Container mit den SelraTix-Objekten
        /// </summary>
        /// <param name="lstObjects">Liste der Objekte</param>
        /// <returns>SelraTix-Objekte in einem ScObjs-Container</returns>
        public static ScObjs FromObjList(IEnumerable<ObjectId> lstObjects)
        {
            // Null or empty input gives an empty collection without touching the shared ScObjData
            // switches.
            if (lstObjects != null && lstObjects.Count() > 0)
            {
                ScObjs oResult = new ScObjs();
                // The shared UseList switch is on only around the reading loop and is switched off
                // before ReadedData is read.
                ScObjData.UseList = true;
                using (ProgressMeter pm = new ProgressMeter())
                {
                    pm.SetLimit((int)lstObjects.Count());
                    pm.Start("Ich lese die Daten aus der Datenbank...");
                    foreach (ObjectId obj in lstObjects)
                    {
                        pm.MeterProgress();
                        oResult.Add(new ScObj(obj));
                    }
                    pm.Stop();
                }
                ScObjData.UseList = false;

                // UsedCodes comes from the shared ReadedData, not from the objects in this list,
                // and both lists are sorted by code in ascending order.
                oResult.UsedCodes = new ScObjDatas(ScObjData.ReadedData.Values);
                oResult.UsedCodes.Sort((o1, o2) => { return o1.ScData.Code.CompareTo(o2.ScData.Code); });
                oResult.Sort((o1, o2) => { return o1.ScData.Code.CompareTo(o2.ScData.Code); });
                return oResult;
            }
            else
                return new ScObjs();
        }
        #endregion

        #region Impl. Anbindung an die Datenbank

        private ScObjDatas usedCodes = null;
        public ScObjDatas UsedCodes
        {
            get
            {
                // Lazy fill: an empty code list is rebuilt from the items, keeping the first
                // object for each distinct ScData. Example: objects with codes A, A, B give two
                // entries, the first A object and the B object.
                if (usedCodes == null)
                    usedCodes = new ScObjDatas();
                if (usedCodes.Count == 0)
                {
                    if (Count > 0)
                    {
                        foreach (ScObj obj in this)
                            if (!usedCodes.Any(c => c.ScData.Equals(obj.ScData)))
                                usedCodes.Add(obj);
                    }
                }
                return usedCodes;
            }
            private set { usedCodes = value; }
        }
        #endregion
        #region Konstruktoren
        public ScObjs() : base()
        {
        }
        public ScObjs(IEnumerable<ScObj> objects)
        {
            this.AddRange(objects.ToList());
        }
        #endregion
        /// <summary>Liefert eine SelraTix-Liste mit den gültigen Objekten.</summary>
        /// <returns>Datensammlung mit SelraTix-Objekten.</returns>
        public ScObjs GetValidOnly()
        {
            // Returns a new collection whose UsedCodes is built lazily from its own items.
            return new ScObjs(this.FindAll(oItem => oItem.IsValid));
        }
    }
    #endregion
}
