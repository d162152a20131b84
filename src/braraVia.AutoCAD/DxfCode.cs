/*
 * Pairs DXF group codes with values. Extension methods build TypedValue instances or generic
 * DxfCodeValue wrappers. Those wrappers expose a DxfCode-typed Code and a T-typed Value over the
 * untyped code and value stored by GCValue.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
    public static class DxfCodeExtension
    {
        public static TypedValue ToTypedValue(this DxfCode nGC, object oVal)
        {
            // A null value yields a TypedValue that carries only the group code.
            if (oVal == null)
                return new TypedValue((int) nGC);
            else
                return new TypedValue((int) nGC, oVal);
        }

        public static DxfCodeValue<int> CreateValue (this DxfCode code, int value)
        {
            return new DxfCodeValue<int>(code, value);
        }

        public static DxfCodeValue<double> CreateValue (this DxfCode code, double value)
        {
            return new DxfCodeValue<double>(code, value);
        }

        public static DxfCodeValue<ObjectId> CreateValue (this DxfCode code, ObjectId value)
        {
            return new DxfCodeValue<ObjectId>(code, value);
        }

        public static DxfCodeValue<string> CreateValue (this DxfCode code, string value)
        {
            return new DxfCodeValue<string>(code, value);
        }
    }

    public abstract class DxfCodeValue : GCValue
    {
        /// <summary>
        /// Casts the integer code held by the base to and from DxfCode.
        /// </summary>
        public new DxfCode Code {
            get {
                return (DxfCode) base.Code;
            }
            protected set {
                base.Code = (int) value;
            }
        }

        public DxfCodeValue (DxfCode code, object value) : base(code, value)
        {

        }

        public DxfCodeValue (int code, object value) : base(code, value)
        {

        }
    }

    public class DxfCodeValue<T> : DxfCodeValue
    {
        public new T Value {
            get {
                // The constructor stores a T, so this cast matches it.
                return (T) base.Value;
            }
        }

        public DxfCodeValue (DxfCode code, T value) : base (code, value) {}

        public TypedValue ToTypedValue()
        {
            return new TypedValue((int) Code, Value);
        }
    }
}
