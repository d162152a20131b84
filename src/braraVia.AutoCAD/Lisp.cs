/*
 * Connects .NET code to Visual LISP through its COM automation object, and to the current
 * document's LISP symbols and command line. VLispExecute lazily obtains VL.Application.16, caches
 * it in a static field and evaluates an expression string. It returns the result, or null.
 * VLispClose releases the cached object.
 */
using System;

using System.Runtime.InteropServices;
using System.Reflection;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;

namespace braraVia.AutoCAD
{
	public static class Lisp
	{
		static Object _VLisp = null;
		/// <summary>
		/// Tries a running instance first and creates one only if none is found. Failures are
		/// silent and leave _VLisp null, so VLispExecute returns null.
		/// </summary>
		private static void Init()
		{
			if (_VLisp == null)
			{
				try
				{
					_VLisp = Marshal2.GetActiveObject("VL.Application.16");
				}
				catch { }

				if (_VLisp == null)
				{
					try
					{
						_VLisp = Microsoft.VisualBasic.Interaction.CreateObject("VL.Application.16");
					}
					catch { }
				}
			}
		}
		private static void Close()
		{
			Close(_VLisp);
			_VLisp = null;
		}
		private static void Close(Object oComObj)
		{
			if (oComObj != null && Marshal.IsComObject(oComObj))
			{
				Marshal.ReleaseComObject(oComObj);
				oComObj = null;
			}
		}
		/// <summary>
		/// Every late-bound call passes through here. Any exception yields null, which later steps
		/// in a call chain receive as their input.
		/// </summary>
		private static Object Invoke(Object oComObj, String strMember, System.Reflection.BindingFlags nFlags, params object[] arrArgs)
		{
			Object oResult = null;
			try { oResult = oComObj.GetType().InvokeMember(strMember, nFlags, null, oComObj, arrArgs); }
			catch (System.Reflection.TargetInvocationException e) { String strError = e.Message; }
			catch (Exception e) { String strError = e.Message; }
			return oResult;
		}
		private static Object Do(Object oComObj, String strMember, params object[] arrArgs)
		{
			return Invoke(oComObj, strMember, System.Reflection.BindingFlags.InvokeMethod, arrArgs);
		}
		private static Object Get(Object oComObj, String strMember, params object[] arrArgs)
		{
			return Invoke(oComObj, strMember, System.Reflection.BindingFlags.GetProperty, arrArgs);
		}
		private static Object Set(Object oComObj, String strMember, params object[] arrArgs)
		{
			return Invoke(oComObj, strMember, System.Reflection.BindingFlags.SetProperty, arrArgs);
		}
		private static Object Item(Object oComObj, String strName) { return Get(oComObj, "Item", strName); }
		private static Object Call(Object oComObj, Object uValue) { return Do(oComObj, "Funcall", uValue); }

		public static void VLispClose()
		{
			braraVia.AutoCAD.Lisp.Close();
		}
		public static object VLispExecute(String strExpression)
		{
			Object oResult = null;
			braraVia.AutoCAD.Lisp.Init();
			if (braraVia.AutoCAD.Lisp._VLisp != null)
			{
				Object oDoc = Get(_VLisp, "ActiveDocument");
				Object oCols = Get(oDoc, "Functions");
				Object oRead = Item(oCols, "read");
				Object oEval = Item(oCols, "eval");
				// Reading the defun text gives a form, and evaluating that form defines read-eval,
				// which reads a string and evaluates it. This redefinition runs on every call.
				Object oDefun = Call(oRead, "(defun read-eval (arg)(eval (read arg)))");
				Object oCallEval = Call(oEval, oDefun);
				Object oReadEval = Item(oCols, "read-eval");
				// The expression is passed as a string, so parsing happens inside LISP.
				oResult = Call(oReadEval, strExpression);

				// Only the intermediate references are released; _VLisp stays cached until
				// VLispClose.
				Close(oCallEval);
				Close(oDefun);
				Close(oReadEval);
				Close(oEval);
				Close(oRead);
				Close(oCols);
				Close(oDoc);
			}
			return oResult;
		}

		// LISP 
		public static Boolean IsSym(String strName) { return Lisp.GetSym(strName) != null; }
		/// <summary>
		/// A ResultBuffer is returned as is, and any other non-null value is wrapped as a single
		/// TypedValue. An unset symbol gives null.
		/// </summary>
		public static Autodesk.AutoCAD.DatabaseServices.ResultBuffer GetSym(String strName) { var v = Docs.CurrentDoc.GetLispSymbol(strName); return v as ResultBuffer ?? (v == null ? null : new ResultBuffer(v.ToTypedValue())); }
		public static int SetSym(String strName, Autodesk.AutoCAD.DatabaseServices.ResultBuffer rb)
		{
			Docs.CurrentDoc.SetLispSymbol(strName, rb);
			return 0;
		}

		public static int PostCmd(String strCmd)
		{
			// The string is queued with echo on and runs asynchronously, so it has not executed
			// when this returns.
			braraVia.AutoCAD.Docs.CurrentDoc.SendStringToExecute(strCmd, true, false, true);
			return 0;
		}
		public static void StartCmd(String strCmd, Boolean doInitDlg = false)
		{
			braraVia.AutoCAD.Docs.CurrentDoc.SendStringToExecute(strCmd, true, false, true);
		}
		public static Boolean IsRegenCmd(String strCmd)
		{
			// The comparison is exact, so "regen" returns false.
			return strCmd == "REGEN" || strCmd == "REGENALL" || strCmd == "REDRAW";
		}
		public static Boolean IsZoomCmd(String strCmd)
		{
			return strCmd == "ZOOM" || strCmd == "PAN" || strCmd == "REGEN" || strCmd == "REGENALL" || strCmd == "REDRAW" || strCmd == "ORBIT" || strCmd == "SCROLL" || strCmd == "INTELLIPAN" || strCmd == "INTELLIZOOM" || strCmd == "VPORTS";
		}
	}
}
