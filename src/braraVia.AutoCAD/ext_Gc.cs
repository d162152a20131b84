/*
 * Pairs DXF group codes with values for building TypedValue entries. It provides an int extension,
 * a base class holding a code and a boxed value, and a generic subclass with typed access.
 */
using TD = Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
    public static class GCExtension
    {
        /// <summary>
        /// A null value produces a code-only TypedValue.
        /// </summary>
        public static TD.TypedValue ToTypedValue(this int nGC, object oVal)
        {
            if (oVal == null) return new TD.TypedValue(nGC);
            return new TD.TypedValue(nGC, oVal);
        }
    }

    public abstract class GCValue
    {
        public int Code { get; protected set; }
        public object Value { get; protected set; }
        public GCValue(TD.DxfCode code, object value) : this((int)code, value) { }
        public GCValue(int code, object value)
        {
            Code = code;
            Value = value;
        }
        public override string ToString()
        {
            // Prints, for example, "{ 1: abc }", or "{ 0 }" when the value is null.
            return "{ " + Code.ToString() + (Value != null ? ": " + Value.ToString() : "") + " }";
        }
    }

    public class GCValue<T> : GCValue
    {
        /// <summary>
        /// Hides the base property and casts the stored object back to T.
        /// </summary>
        public new T Value
        {
            get { return (T)base.Value; }
        }
        public GCValue(TD.DxfCode code, T value) : base(code, value) { }
        public GCValue(int code, T value) : base(code, value) { }
        public TD.TypedValue ToTypedValue()
        {
            return new TD.TypedValue(Code, Value);
        }
    }

}
