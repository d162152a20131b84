// Stand-in for the AutoCAD host's Lisp reader: `(name arg ...)` calls a [LispFunction] with a
// ResultBuffer built from the arguments and prints the result in Lisp form. Arguments: strings,
// numbers, T/nil, quoted lists ('(x y z) of numbers is a point, (a . b) a dotted pair), symbols set
// by the plug-ins, (entlast), (handent "h"), (ssget ["X" [filter]]), (list ...) and nested calls.
// Part of the host stand-in in stubs/AutoCAD.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using CoreApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.Host
{
    internal static partial class Lisp
    {
        private sealed class Sym { public string Name; public override string ToString() => Name; }
        private sealed class Dotted { public object Car, Cdr; }
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static Document Doc => CoreApp.DocumentManager.MdiActiveDocument;

        internal static void Run(string text)
        {
            try
            {
                int pos = 0;
                object expr = Parse(text, ref pos);
                CommandLine.Write("\n" + Print(Eval(expr, true)) + "\n");
            }
            catch (System.Exception e)
            {
                var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                CommandLine.Write("\n; error: " + inner.Message + "\n");
            }
        }

        #region Reader
        private static object Parse(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            if (i >= s.Length) throw new FormatException("malformed list on input");
            char c = s[i];
            if (c == '\'') { i++; return new List<object> { new Sym { Name = "QUOTE" }, Parse(s, ref i) }; }
            if (c == '(')
            {
                i++;
                var list = new List<object>();
                while (true)
                {
                    while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    if (i >= s.Length) throw new FormatException("malformed list on input");
                    if (s[i] == ')') { i++; return list; }
                    object item = Parse(s, ref i);
                    if (item is Sym d && d.Name == "." && list.Count == 1)
                    {
                        object cdr = Parse(s, ref i);
                        while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                        if (i < s.Length && s[i] == ')') i++;
                        return new Dotted { Car = list[0], Cdr = cdr };
                    }
                    list.Add(item);
                }
            }
            if (c == '"')
            {
                var sb = new StringBuilder();
                for (i++; i < s.Length && s[i] != '"'; i++)
                {
                    if (s[i] == '\\' && i + 1 < s.Length)
                    {
                        char e = s[++i];
                        sb.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e == 'r' ? '\r' : e == 'e' ? (char)27 : e);
                    }
                    else sb.Append(s[i]);
                }
                i++;
                return sb.ToString();
            }
            int start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '(' && s[i] != ')') i++;
            string tok = s.Substring(start, i - start);
            if (int.TryParse(tok, NumberStyles.Integer, Inv, out int n)) return n;
            if (double.TryParse(tok, NumberStyles.Float, Inv, out double d2)) return d2;
            return new Sym { Name = tok.ToUpperInvariant() };
        }
        #endregion

        #region Evaluation
        /// <summary>Evaluates an expression; a Lisp function's result stays as returned.</summary>
        private static object Eval(object x, bool top = false)
        {
            switch (x)
            {
                case Sym s:
                    if (s.Name == "T") return true;
                    if (s.Name == "NIL") return null;
                    return Doc?.GetLispSymbol(s.Name);
                case Dotted d: return d;
                case List<object> l when l.Count == 0: return null;
                case List<object> l:
                    string head = (l[0] as Sym)?.Name ?? throw new FormatException("bad function: " + Print(l[0]));
                    var args = l.Skip(1).ToList();
                    switch (head)
                    {
                        case "QUOTE": return Quote(args[0]);
                        case "LIST": return args.Select(a => Eval(a)).ToList();
                        case "ENTLAST": return Doc.Editor.Resolve("L") is ObjectId id && !id.IsNull ? (object)id : null;
                        case "HANDENT": return Doc.Editor.Resolve(Convert.ToString(Eval(args[0]))) is ObjectId h && !h.IsNull ? (object)h : null;
                        case "SSGET":
                            var filter = args.Count > 1 ? new SelectionFilter(((IEnumerable)Eval(args[1])).Cast<object>().Select(o => { var dp = (Dotted)o; return new TypedValue(Convert.ToInt32(dp.Car), dp.Cdr); }).ToArray()) : null;
                            var r = args.Count > 0 && "X".Equals(Eval(args[0])) ? Doc.Editor.SelectAll(filter) : Doc.Editor.GetSelection(filter);
                            return r.Status == PromptStatus.OK ? r.Value : null;
                        case "SETQ":
                            object v = null;
                            for (int k = 0; k + 1 < args.Count; k += 2)
                            {
                                v = Eval(args[k + 1]);
                                // A list is kept as the host keeps it, a result buffer.
                                Doc.SetLispSymbol(((Sym)args[k]).Name, v is List<object> || v is Dotted ? new ResultBuffer(ToTyped(v).ToArray()) : v);
                            }
                            return v;
                    }
                    if (VisualLisp(head, args, out object vl)) return vl;
                    if (head.StartsWith("C:") && Program.Commands.ContainsKey(head.Substring(2))) { Program.Run(head.Substring(2)); return null; }
                    if (!Program.LispFunctions.TryGetValue(head, out MethodInfo m)) throw new MissingMethodException("no function definition: " + head);
                    ResultBuffer rb = null;
                    if (args.Count > 0)
                    {
                        rb = new ResultBuffer();
                        foreach (var a in args) foreach (var tv in ToTyped(Eval(a))) rb.Add(tv);
                    }
                    return m.Invoke(Program.Target(m, Doc), m.GetParameters().Length == 0 ? null : new object[] { rb });
                default: return x;
            }
        }

        /// <summary>A quoted datum: lists of 2 or 3 numbers become points.</summary>
        private static object Quote(object x)
        {
            if (x is List<object> l)
            {
                if ((l.Count == 2 || l.Count == 3) && l.All(o => o is int || o is double))
                {
                    var d = l.Select(o => Convert.ToDouble(o)).ToArray();
                    return d.Length == 2 ? (object)new Point2d(d[0], d[1]) : new Point3d(d);
                }
                return l.Select(Quote).ToList();
            }
            if (x is Dotted dp) return new Dotted { Car = Quote(dp.Car), Cdr = Quote(dp.Cdr) };
            if (x is Sym s) return s.Name == "NIL" ? null : s.Name == "T" ? (object)true : s;
            return x;
        }

        /// <summary>The typed values that pass a Lisp value to a function.</summary>
        private static IEnumerable<TypedValue> ToTyped(object v)
        {
            switch (v)
            {
                case null: yield return new TypedValue((int)LispDataType.Nil); break;
                case bool b: yield return new TypedValue(b ? (int)LispDataType.T_atom : (int)LispDataType.Nil); break;
                case string s: yield return new TypedValue((int)LispDataType.Text, s); break;
                case int i when i >= short.MinValue && i <= short.MaxValue: yield return new TypedValue((int)LispDataType.Int16, (short)i); break;
                case int i: yield return new TypedValue((int)LispDataType.Int32, i); break;
                case short i: yield return new TypedValue((int)LispDataType.Int16, i); break;
                case double d: yield return new TypedValue((int)LispDataType.Double, d); break;
                case Point2d p: yield return new TypedValue((int)LispDataType.Point2d, p); break;
                case Point3d p: yield return new TypedValue((int)LispDataType.Point3d, p); break;
                case ObjectId id: yield return new TypedValue((int)LispDataType.ObjectId, id); break;
                case SelectionSet ss: yield return new TypedValue((int)LispDataType.SelectionSet, ss); break;
                case Sym sym: yield return new TypedValue((int)LispDataType.Text, sym.Name); break;
                case TypedValue tv: yield return tv; break;
                case ResultBuffer rb:
                    var a = rb.AsArray();
                    if (a.Length == 1 || OneList(a)) { foreach (var t in a) yield return t; break; }
                    yield return new TypedValue((int)LispDataType.ListBegin);
                    foreach (var t in a) yield return t;
                    yield return new TypedValue((int)LispDataType.ListEnd);
                    break;
                case Dotted dp:
                    yield return new TypedValue((int)LispDataType.ListBegin);
                    foreach (var t in ToTyped(dp.Car)) yield return t;
                    foreach (var t in ToTyped(dp.Cdr)) yield return t;
                    yield return new TypedValue((int)LispDataType.DottedPair);
                    break;
                case IEnumerable e:
                    yield return new TypedValue((int)LispDataType.ListBegin);
                    foreach (var o in e) foreach (var t in ToTyped(o)) yield return t;
                    yield return new TypedValue((int)LispDataType.ListEnd);
                    break;
                default: yield return new TypedValue((int)LispDataType.Text, v.ToString()); break;
            }
        }

        /// <summary>True where the values are one list: its ListBegin closes at the last value.</summary>
        private static bool OneList(TypedValue[] a)
        {
            int depth = 0;
            for (int i = 0; i < a.Length; i++)
            {
                var t = (LispDataType)a[i].TypeCode;
                if (t == LispDataType.ListBegin) depth++;
                else if (t == LispDataType.ListEnd || t == LispDataType.DottedPair) depth--;
                if (depth == 0) return i == a.Length - 1 && i > 0;
            }
            return false;
        }
        #endregion

        #region Printer
        /// <summary>A value in Lisp form; a result buffer of one item prints as that item, of several as a list.</summary>
        internal static string Print(object v)
        {
            switch (v)
            {
                case null: return "nil";
                case bool b: return b ? "T" : "nil";
                case string s: return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
                case double d: return Num(d);
                case float f: return Num(f);
                case short _: case int _: case long _: case byte _: return Convert.ToString(v, Inv);
                case Point2d p: return "(" + Num(p.X) + " " + Num(p.Y) + ")";
                case Point3d p: return "(" + Num(p.X) + " " + Num(p.Y) + " " + Num(p.Z) + ")";
                case ObjectId id: return id.IsNull ? "nil" : "<Entity name: " + id.Handle + ">";
                case SelectionSet ss: return "<Selection set: " + ss.Count + ">";
                case Dotted dp: return "(" + Print(dp.Car) + " . " + Print(dp.Cdr) + ")";
                case TypedValue tv: return PrintTyped(new[] { tv });
                case ResultBuffer rb: return PrintTyped(rb.AsArray());
                case IEnumerable e: return "(" + string.Join(" ", e.Cast<object>().Select(Print)) + ")";
                default: return v.ToString();
            }
        }

        private static string Num(double d) =>
            Math.Abs(d - Math.Round(d)) < 1e-12 && Math.Abs(d) < 1e15 ? Math.Round(d).ToString("0", Inv) + ".0" : d.ToString("0.######", Inv);

        private static string PrintTyped(TypedValue[] values)
        {
            var stack = new Stack<List<string>>();
            var top = new List<string>();
            stack.Push(top);
            foreach (TypedValue tv in values)
            {
                switch ((LispDataType)tv.TypeCode)
                {
                    case LispDataType.ListBegin: stack.Push(new List<string>()); break;
                    case LispDataType.ListEnd:
                    case LispDataType.DottedPair:
                        if (stack.Count == 1) break;
                        var items = stack.Pop();
                        stack.Peek().Add(items.Count == 0 ? "nil" : "(" + (tv.TypeCode == (short)LispDataType.DottedPair && items.Count == 2 ? items[0] + " . " + items[1] : string.Join(" ", items)) + ")");
                        break;
                    case LispDataType.Nil: stack.Peek().Add("nil"); break;
                    case LispDataType.T_atom: stack.Peek().Add("T"); break;
                    case LispDataType.None:
                    case LispDataType.Void: break;
                    default: stack.Peek().Add(Print(tv.Value)); break;
                }
            }
            while (stack.Count > 1) { var items = stack.Pop(); stack.Peek().Add("(" + string.Join(" ", items) + ")"); }
            return top.Count == 0 ? "nil" : top.Count == 1 ? top[0] : "(" + string.Join(" ", top) + ")";
        }
        #endregion
    }
}
