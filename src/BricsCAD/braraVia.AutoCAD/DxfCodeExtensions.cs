using System;
using Oda = Teigha;

namespace braraVia.AutoCAD
{
    /// <summary>
    /// Erweiterung von DxfCode, so dass DxfCode bei der Eigenschaftsvergabe wie eine Grouping Code verwendet werden kann.
    /// </summary>
    public static class DxfCodeExtension
    {
        /// <summary>
        /// Bei Bedarf ein TypedValue erstellen.
        /// </summary>
        /// <param name="value">Der zu packende Wert</param>
        /// <returns>Ein TypedValue</returns>
        public static Oda.DatabaseServices.TypedValue ToTypedValue(this Oda.DatabaseServices.DxfCode nGC, object oVal)
        {
            // A null value yields a TypedValue carrying only the code.
            if (oVal == null)
                return new Oda.DatabaseServices.TypedValue((int)nGC);
            else
                return new Oda.DatabaseServices.TypedValue((int)nGC, oVal);
        }

        /// <summary>
        /// Erstellung eines typisierten GCValues, je nach dem Typ des Wertes.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DxfCodeValue<int> CreateValue(this Oda.DatabaseServices.DxfCode code, int value)
        {
            // The overloads fix T by the argument's static type, so an int literal gives
            // DxfCodeValue<int>, not double.
            return new DxfCodeValue<int>(code, value);
        }

        /// <summary>
        /// Erstellung eines typisierten GCValues, je nach dem Typ des Wertes.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DxfCodeValue<double> CreateValue(this Oda.DatabaseServices.DxfCode code, double value)
        {
            return new DxfCodeValue<double>(code, value);
        }

        /// <summary>
        /// Erstellung eines typisierten GCValues, je nach dem Typ des Wertes.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DxfCodeValue<Oda.DatabaseServices.ObjectId> CreateValue(this Oda.DatabaseServices.DxfCode code, Oda.DatabaseServices.ObjectId value)
        {
            return new DxfCodeValue<Oda.DatabaseServices.ObjectId>(code, value);
        }
        /// <summary>
        /// Erstellung eines typisierten GCValues, je nach dem Typ des Wertes.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DxfCodeValue<string> CreateValue(this Oda.DatabaseServices.DxfCode code, string value)
        {
            return new DxfCodeValue<string>(code, value);
        }
    }

    /// <summary>
    /// Basisklasse für DxfCode Wert.
    /// </summary>
    public abstract class DxfCodeValue : GCValue
    {
        #region Properties

        /// <summary>
        /// DxfCode Wert.
        /// </summary>
        public new Oda.DatabaseServices.DxfCode Code
        {
            // Reinterprets the base integer code as a DxfCode; any int is accepted, also values
            // outside the enum.
            get { return (Oda.DatabaseServices.DxfCode)base.Code; }
            protected set { base.Code = (int)value; }
        }

        #endregion Properties

        #region Constructors & Deconstructors

        /// <summary>
        /// Konstruktor zum Festlegen von Code und Grouping Code Wert.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="value"></param>
        public DxfCodeValue(Oda.DatabaseServices.DxfCode code, object value) : base(code, value)
        {
        }

        /// <summary>
        /// Konstruktor zum Festlegen von Code und Grouping Code Wert.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="value"></param>
        public DxfCodeValue(int code, object value) : base(code, value)
        {
        }

        #endregion Constructors & Deconstructors
    }

    /// <summary>
    /// DXF Code GC Wert.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DxfCodeValue<T> : DxfCodeValue
    {
        #region Properties

        /// <summary>
        /// Wert der GC.
        /// </summary>
        public new T Value
        {
            // The cast throws if the stored value is not a T; only the typed constructor
            // guarantees that it is.
            get { return (T)base.Value; }
        }

        #endregion Properties

        #region Constructors & Deconstructors

        /// <summary>
        /// Konstruktor zum Festlegen von Code und Grouping Code Wert.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="value"></param>
        public DxfCodeValue(Oda.DatabaseServices.DxfCode code, T value) : base(code, value)
        {
        }

        #endregion Constructors & Deconstructors

        #region Methods

        public Oda.DatabaseServices.TypedValue ToTypedValue()
        {
            // The value is passed as the boxed T, so the TypedValue's runtime type matches T.
            return new Oda.DatabaseServices.TypedValue((int)this.Code, this.Value);
        }
        #endregion Methods
    }
}
