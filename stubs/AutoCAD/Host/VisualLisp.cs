// Stand-in for the host's Visual LISP ActiveX server (ProgID "VL.Application.16"): the application, its active
// document and the document's Lisp functions, called by Funcall with one argument, as plug-ins drive it late-bound.
// Its functions are the host stand-in's Lisp evaluator (Host/Lisp.cs), which this file extends by READ, EVAL,
// DEFUN (a user function's arguments are bound while it runs), VLAX-ENAME->VLA-OBJECT, VLAX-LDATA-GET and
// VLAX-LDATA-PUT. An object's LDATA is kept in its extension dictionary, one VLO-VL object a key holding the value
// in Lisp form (group 300), so it is saved with the drawing. Part of the host stand-in in stubs/AutoCAD.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Host
{
    [ProgId("VL.Application.16")]
    public class VLApplication
    {
        public VLDocument ActiveDocument { get; } = new VLDocument();
    }

    public class VLDocument
    {
        public VLFunctions Functions { get; } = new VLFunctions();
    }

    /// <summary>The Lisp functions of the active document by name: the built-in ones above and those made by DEFUN.</summary>
    public class VLFunctions
    {
        public VLFunction this[string name] =>
            Lisp.IsFunction(name.ToUpperInvariant()) ? new VLFunction(name.ToUpperInvariant()) : throw new ArgumentException("no function definition: " + name);
    }

    public class VLFunction
    {
        readonly string _name;
        internal VLFunction(string name) { _name = name; }
        /// <summary>Calls the function with the value as its (already evaluated) argument.</summary>
        public object Funcall(object arg) => Lisp.Apply(_name, new List<object> { arg });
    }

    internal static partial class Lisp
    {
        static readonly string[] Builtins = { "READ", "EVAL", "VLAX-ENAME->VLA-OBJECT", "VLAX-LDATA-GET", "VLAX-LDATA-PUT" };

        /// <summary>A function made by DEFUN: the symbol's value is its parameter list followed by its body.</summary>
        static List<object> UserFunction(string name) => Doc?.GetLispSymbol(name) is List<object> f && f.Count > 1 && f[0] is List<object> ? f : null;
        internal static bool IsFunction(string name) => Builtins.Contains(name) || UserFunction(name) != null;

        /// <summary>DEFUN, or a call of one of these functions; false for other names.</summary>
        static bool VisualLisp(string head, List<object> args, out object result)
        {
            result = null;
            if (head == "DEFUN") { Doc.SetLispSymbol(((Sym)args[0]).Name, args.Skip(1).ToList()); result = args[0]; return true; }
            if (!IsFunction(head)) return false;
            result = Apply(head, args.Select(a => Eval(a)).ToList());
            return true;
        }

        internal static object Apply(string name, List<object> a)
        {
            switch (name)
            {
                case "READ": int pos = 0; return Parse((string)a[0], ref pos);
                case "EVAL": return Eval(a[0]);
                case "VLAX-ENAME->VLA-OBJECT": return Object(a[0]);
                case "VLAX-LDATA-GET": return LDataGet(Object(a[0]), (string)a[1]);
                case "VLAX-LDATA-PUT": return LDataPut(Object(a[0]), (string)a[1], a[2]);
            }
            var f = UserFunction(name) ?? throw new MissingMethodException("no function definition: " + name);
            var pars = ((List<object>)f[0]).Cast<Sym>().Select(s => s.Name).Where(n => n != "/").ToList();
            var old = pars.Select(p => Doc.GetLispSymbol(p)).ToList();
            try
            {
                for (int i = 0; i < pars.Count; i++) Doc.SetLispSymbol(pars[i], i < a.Count ? a[i] : null);
                object r = null;
                foreach (var x in f.Skip(1)) r = Eval(x);
                return r;
            }
            finally { for (int i = 0; i < pars.Count; i++) Doc.SetLispSymbol(pars[i], old[i]); }
        }

        /// <summary>The object of an entity name; the stand-in's VLA object is the database object itself.</summary>
        static DBObject Object(object o) => o as DBObject ?? (o is ObjectId id && id.Obj != null ? id.Obj : throw new ArgumentException("bad argument type: lentityp " + Print(o)));

        static object LDataGet(DBObject o, string key)
        {
            var dict = o.ExtensionDictionary.Obj as DBDictionary;
            if (dict == null || !dict.Contains(key) || !(dict[key].Obj is VlispLData v)) return null;
            int pos = 0;
            return Quote(Parse((string)v.Data.First(t => t.TypeCode == 300).Value, ref pos));
        }

        static object LDataPut(DBObject o, string key, object value)
        {
            using (var tr = o.Database.TransactionManager.StartTransaction())
            {
                if (o.ExtensionDictionary.IsNull) tr.GetObject(o.ObjectId, OpenMode.ForWrite, false, true).CreateExtensionDictionary();
                var dict = (DBDictionary)tr.GetObject(o.ExtensionDictionary, OpenMode.ForWrite);
                var v = new VlispLData();
                // Data type (91) and subtype (92) of strings and integers, then the value as Lisp reads it.
                if (value is string || value is int) v.Data.AddRange(new[] { new TypedValue(91, value is string ? 6 : 1), new TypedValue(92, 0) });
                v.Data.Add(new TypedValue(300, Print(value)));
                dict.SetAt(key, v);
                tr.Commit();
            }
            return value;
        }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>One LDATA value of an object (class vlo_VL, DXF name VLO-VL), kept in its extension dictionary.</summary>
    internal sealed class VlispLData : DBObject
    {
        internal List<TypedValue> Data = new List<TypedValue>();
        protected override void CopyLists() => Data = new List<TypedValue>(Data);
    }
}
