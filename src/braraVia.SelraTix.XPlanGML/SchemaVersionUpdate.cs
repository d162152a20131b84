/*
 * Describes the schema structure updates, each a target release plus the names of its update
 * statements, and picks those a database at a given release still needs. StructureUpdates fills a
 * shared static list on first access, sorted by ascending TargetRelease, and GetNeededUpdatesFor
 * filters it to releases above the source release.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace braraVia.SelraTix.XPlanGML
{
    internal struct SchemaVersionUpdate
    {
        static List<SchemaVersionUpdate> structureUpdates;

        static IEnumerable<SchemaVersionUpdate> GetAllUpdates()
        {
            // Reuses the static list, emptying it first, so repeated calls don't add the five
            // entries twice.
            if (structureUpdates == null) structureUpdates = new List<SchemaVersionUpdate>();
            else structureUpdates.Clear();

            structureUpdates.Add(new SchemaVersionUpdate(4.0, "UpdateStructure_4.0"));
            structureUpdates.Add(new SchemaVersionUpdate(4.1, "UpdateStructure_4.1"));
            structureUpdates.Add(new SchemaVersionUpdate(4.2, "UpdateStructure_4.2"));
            structureUpdates.Add(new SchemaVersionUpdate(4.3, "UpdateStructure_4.3"));
            structureUpdates.Add(new SchemaVersionUpdate(4.4, "UpdateStructure_4.4"));

            structureUpdates.Sort(new Comparison<SchemaVersionUpdate>((v1, v2) => v1.TargetRelease.CompareTo(v2.TargetRelease)));
            return structureUpdates;
        }

        public static IEnumerable<SchemaVersionUpdate> StructureUpdates
        {
            get
            {
                if (structureUpdates == null) GetAllUpdates();
                return structureUpdates;
            }
        }

        public double TargetRelease { get; private set; }

        public IEnumerable<string> UpdateStatements { get; private set; }

        public SchemaVersionUpdate(double target, params string[] sqlfiles) : this()
        {
            TargetRelease = target;
            UpdateStatements = sqlfiles;
        }

        /// <summary>
        /// Example: a source release of 4.1 yields the updates for 4.2, 4.3 and 4.4 in that order;
        /// 4.4 or above yields none.
        /// </summary>
        public static IEnumerable<SchemaVersionUpdate> GetNeededUpdatesFor(double sourceRelease)
        {
            var updates = StructureUpdates.Where(s => s.TargetRelease > sourceRelease).ToList();
            updates.Sort(new Comparison<SchemaVersionUpdate>((v1, v2) => v1.TargetRelease.CompareTo(v2.TargetRelease)));
            return updates;
        }
    }
}
