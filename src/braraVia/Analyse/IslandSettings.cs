/*
 * Holds the island calculation parameters: outward offset, calculation method, arc segmentation
 * angle and a debug flag for drawing offset polylines. Values start from the Standard constants.
 * FromDatabase overlays whatever GlobalSettingUtils reads for SettingKeys from a drawing database.
 * AsDictionary writes the same four keys back in the value types that Read expects.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using braraVia.SelraTix;
using braraVia.Resources;
using braraVia.Forms;

namespace braraVia.Analyse
{
    public class IslandSettings
    {
        #region Statics

        /// <summary>
        /// These are the keys that Read consumes and AsDictionary produces; the three places must
        /// stay in sync.
        /// </summary>
        public static readonly string[] SettingKeys = new[] { "ISL_CREATE_OFFSET", "ISL_OFFSET", "ISL_ANGSEG", "ISL_METHOD" };

        public const double StandardOffset = 0.05;
        public const IslandSettingsType StandardMethod = IslandSettingsType.UsingOffset;
        public const double StandardAngleForSegmentation = 3d;

        /// <summary>
        /// Default is one shared instance with public property setters, so any change made through
        /// it is seen by every user of Default, including the dialog when no settings are passed
        /// in.
        /// </summary>
        public static IslandSettings Default { get; private set; } = new IslandSettings();

        #endregion

        #region Variables

        public double Offset { get; set; }
        public IslandSettingsType Method { get; set; }
        public bool CreateOffsetPlinesForDebug { get; set; }
        public double AngleForSegmentation { get; set; }
        #endregion

        #region Lifetime

        /// <summary>
        /// The constructors are private, so instances come only from Default or FromDatabase.
        /// </summary>
        private IslandSettings()
        {
            Offset = StandardOffset;
            Method = StandardMethod;
            AngleForSegmentation = StandardAngleForSegmentation;
        }

        /// <summary>
        /// Chaining to the default constructor first means any key missing from the database keeps
        /// its Standard value.
        /// </summary>
        private IslandSettings(Database db) : this()
        {
            Read(GlobalSettingUtils.Read(db, SettingKeys));
        }

        #endregion

        #region Read/Write

        /// <summary>
        /// Read values from settings
        /// </summary>
        private void Read(Dictionary<string, object> lstValues)
        {
	        // The casts unbox, so stored values must be boxed double and int exactly; a boxed int
	        // under ISL_OFFSET would throw InvalidCastException. Math.Abs keeps offset and angle
	        // non-negative, so -0.05 is read as 0.05.
	        if (lstValues.TryGetValue("ISL_OFFSET", out object vOffset))
		        Offset = Math.Abs((double)vOffset);
	        if (lstValues.TryGetValue("ISL_METHOD", out object vMethod))
		        Method = (IslandSettingsType)vMethod;
	        if (lstValues.TryGetValue("ISL_ANGSEG", out object vSegAngle))
		        AngleForSegmentation = Math.Abs((double)vSegAngle);
	        // Only a stored 1 turns the debug flag on; any other integer leaves it off.
	        if (lstValues.TryGetValue("ISL_CREATE_OFFSET", out object vOffset1))
		        CreateOffsetPlinesForDebug = ((int)vOffset1) == 1;
        }

        /// <summary>
        /// Creates a instance of <see cref="IslandSettings"/> from settings in given database
        /// </summary>
        /// <param name="db">Database to read settings from.</param>
        /// <returns>Settings instance</returns>
        public static IslandSettings FromDatabase(Database db)
        {
            return new IslandSettings(db);
        }

        /// <summary>
        /// Create dictionary with the settings of the island calculation
        /// </summary>
        public Dictionary<string, object> AsDictionary()
        {
	        // The debug flag is stored as 1 or 0 and the method as int, which matches the unboxing
	        // casts in Read.
	        return new()
	        {
		        { "ISL_CREATE_OFFSET", CreateOffsetPlinesForDebug ? 1 : 0 },
                { "ISL_OFFSET", Offset },
                { "ISL_ANGSEG", AngleForSegmentation },
                { "ISL_METHOD", (int)Method }
	        };
        }

        #endregion
    }
}
