/*
 * A list of PolygonArea snapshots that can build entries directly from curves or ids, find one by
 * object id and sort by area. Each Add overload builds the snapshot with the matching PolygonArea
 * constructor, appends it and returns it; duplicates are not checked.
 */
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;

namespace braraVia.AutoCAD
{
    public class PolygonAreaCollection : List<PolygonArea>
    {
        /// <summary>
        /// Returns the first entry with that id, or a default PolygonArea with a null id and zero
        /// area when none matches.
        /// </summary>
        public PolygonArea this[ObjectId oObj] => this.FirstOrDefault(p => p.Polygon == oObj);

        public PolygonAreaCollection() : base() { }

        public PolygonAreaCollection(IEnumerable<PolygonArea> existingList) : base(existingList) { }

        public PolygonArea Add(ObjectId curve)
        {
            var fc = new PolygonArea(curve);
            Add(fc);
            return fc;
        }

        public PolygonArea Add(ObjectId curve, Transaction trans)
        {
            var fc = new PolygonArea(curve, trans);
            Add(fc);
            return fc;
        }

        public PolygonArea Add(Curve curve)
        {
            var fc = new PolygonArea(curve);
            Add(fc);
            return fc;
        }

        public PolygonArea Add(ObjectId curve, double area)
        {
            var fc = new PolygonArea(curve, area);
            Add(fc);
            return fc;
        }

        public void OrderAscending()
        {
            Sort((o1, o2) =>
            {
                return o1.Area.CompareTo(o2.Area);
            });
        }

        public void OrderDescending()
        {
            Sort((o1, o2) =>
            {
                return o2.Area.CompareTo(o1.Area);
            });
        }
    }
}
