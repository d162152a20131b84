using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using braraVia.Common;
using braraVia.SelraTix;
using Microsoft.Win32;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Klasse AcadApp
	/// </summary>
	public static partial class AcadApp
	{
		static AcadApp()
		{
			// The registry key and version are read once here and cached for the lifetime of the
			// add-in; a later profile or host change is not picked up.
			_AcadKey = AcadProductKey.Get;
			_AcadVer = AcadProductKey.Version;
			// Only the first four characters of ACADVER are read, so a value like "25.0s (LMS
			// Tech)" gives 25.0; the result is the numeric release that GetActiveTheme compares
			// against.
			_AcadRel = braraVia.Common.Convert.ToDouble(Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("ACADVER").ToString().Substring(0, 4));
			_AcadProduct = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.Current.Product;
		}
		#region Variablen
		private static string _AcadKey;
		private static string _AcadVer;
		private static double _AcadRel;
		private static string _AcadProduct;
		#endregion
		#region Eigenschaften
		/// <summary>
		/// Aktuelles Farbschema
		/// </summary>
		public static Autodesk.AutoCAD.Internal.ColorThemeEnum ActiveTheme => braraVia.Common.Convert.ToInt(Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("COLORTHEME")) == 0 ? Autodesk.AutoCAD.Internal.ColorThemeEnum.Dark : Autodesk.AutoCAD.Internal.ColorThemeEnum.Light;

		/// <summary>
		/// Rückgabe des AutoCAD-Applications-Objektes (late binding)
		/// </summary>
		public static object AcadCOM
		{
			get
			{
				return Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
			}
		}

		public static HostApplicationServices AcadHost
		{
			get
			{
				return HostApplicationServices.Current;
			}
		}

		/// <summary>
		/// Rückgabe des Windows-Handle des AutoCAD-Applications-Objektes (late binding)
		/// </summary>
		public static int AcadHWND
		{
			get
			{
				// The handle is narrowed to 32 bits and could overflow on a 64-bit process with a
				// large handle value.
				return AcadIntPtr.ToInt32();
			}
		}

		/// <summary>
		/// Rückgabe des Installationspfad von AutoCAD
		/// </summary>
		public static string AcadInstallPath
		{
			get
			{
				string strPath = null;
				try
				{
					RegistryKey acadkey = Registry.LocalMachine.OpenSubKey(_AcadKey);
					if (acadkey != null)
					{
						object reg = acadkey.GetValue("Location");
						if (reg != null) strPath = FileSystem.EndWithBackslash(reg.ToString());
						acadkey.Close();
						acadkey = null;
					}
				}
				catch (Exception exc)
				{
					string strExc = exc.Message;
				}
				return strPath;
			}
		}

		/// <summary>
		/// Das Windows-Handle des AutoCAD-Parentfenst als IntPtr
		/// </summary>
		public static IntPtr AcadIntPtr
		{
			get
			{
				return Autodesk.AutoCAD.ApplicationServices.Application.MainWindow.Handle;
			}
		}

		/// <summary>
		/// Rückgabe, wenn AutoCAD Map läuft.
		/// </summary>
		public static bool AcadIsMap
		{
			get
			{
				bool tf = false;
				// The loop stops at the first module named acadmap.arx; any other module list
				// gives false.
				foreach (ProcessModule pm in AcadProcess.Modules)
				{
					tf = pm.ModuleName.ToLower() == "acadmap.arx";
					if (tf) break;
				}
				return tf;
			}
		}

		/// <summary>
		/// Rückgabe des AutoCAD-Registry-Key
		/// </summary>
		public static string AcadKey
		{
			get
			{
				return _AcadKey;
			}
		}

		/// <summary>
		/// alle Module
		/// </summary>
		public static string[] AcadModules
		{
			get
			{
				List<string> lstModules = [];
				foreach (ProcessModule pm in AcadProcess.Modules) lstModules.Add(pm.ModuleName.ToLower());
				// Names are already lower-cased, so the upper-case comparison sorts them
				// alphabetically without regard to case.
				if (lstModules.Count > 0) lstModules.Sort(delegate (string s1, string s2) { return s1.ToUpper().CompareTo(s2.ToUpper()); });
				string[] arrModules = [.. lstModules];
				return arrModules;
			}
		}

		/// <summary>
		/// Rückgabe des ProductName von AutoCAD
		/// </summary>
		public static string AcadName
		{
			get
			{
				string strName = null;
				try
				{
					RegistryKey acadkey = Registry.LocalMachine.OpenSubKey(_AcadKey);
					if (acadkey != null)
					{
						object reg = acadkey.GetValue("ProductName");
						if (reg != null) strName = FileSystem.EndWithBackslash(reg.ToString());
						acadkey.Close();
						acadkey = null;
					}
				}
				catch (Exception exc)
				{
					string strExc = exc.Message;
					strName = "AutoCAD";
				}
				// The value returned comes from HostApplicationServices.Product, read in the
				// static constructor, and not from the registry value read above.
				return _AcadProduct;
			}
		}

		/// <summary>
		/// Rückgabe des aktuellen AutoCAD-Processobject
		/// </summary>
		public static Process AcadProcess
		{
			get
			{
				return Process.GetCurrentProcess();
			}
		}
		/// <summary>
		/// Rückgabe des Profilname aus dem AutoCAD-Konfigurations-Register
		/// </summary>
		public static string AcadProfile
		{
			get
			{
				return SysVar.Get("CPROFILE").ToString();
			}
		}

		/// <summary>
		/// Rückgabe des Registrypfad des AutoCAD-Profil
		/// </summary>
		public static string AcadProfileRegKey
		{
			get
			{
				return Path.Combine(AcadKey, "Profiles", AcadProfile);
			}
		}
		/// <summary>
		/// Rückgabe der AutoCAD Version
		/// </summary>
		public static double AcadRel
		{
			get
			{
				return _AcadRel;
			}
		}

		/// <summary>
		/// Liste des Suchpfades
		/// </summary>
		public static List<string> AcadSearchPaths
		{
			get
			{
				string strPath;
				List<string> lstPaths = AcadSupportPaths;
				strPath = AcadWorkPath;
				// Insert(0) puts the working folder first, ahead of every support path.
				if (strPath != null && ContainsNot(lstPaths, strPath)) lstPaths.Insert(0, strPath);
				strPath = Docs.CurrentDocDir;
				// Insert(1) places the drawing folder right after the working folder when that was
				// inserted, otherwise ahead of the support paths.
				if (strPath != null && ContainsNot(lstPaths, strPath)) lstPaths.Insert(1, strPath);
				strPath = AcadInstallPath;
				// The install folder is appended last, so it is searched after all other paths.
				if (strPath != null && ContainsNot(lstPaths, strPath)) lstPaths.Add(strPath);
				return lstPaths;
			}
		}

		/// <summary>
		/// Liste der Supportpfade
		/// </summary>
		public static List<string> AcadSupportPaths
		{
			get
			{
				string strPaths;

				// Lese Registry
				object oPath = Registry.GetValue(Path.Combine("HKEY_CURRENT_USER\\" + AcadProfileRegKey, "General"), "ACAD", null);
				// When the profile has no ACAD value in the registry, the ACAD environment setting
				// is used instead.
				if (oPath == null) strPaths = SysVar.GetEnv("ACAD");
				else strPaths = oPath.ToString();

				// Duplicates are removed case-insensitively by grouping on the upper-cased path;
				// the first spelling of each group is kept, and empty entries from ";;" are
				// dropped.
				return [.. (from item in strPaths.Split(';') where !string.IsNullOrEmpty(item)
										group item by item.ToUpper() into grp select grp.FirstOrDefault()).Select(path => FileSystem.EndWithBackslash(path))];
			}
		}

		/// <summary>
		/// Hilfsroutine: nur einfügen, wenn noch nicht vorhanden
		/// </summary>
		/// <param name="lstPaths"></param>
		/// <param name="strPath"></param>
		/// <returns></returns>
		private static bool ContainsNot(List<string> lstPaths, string strPath)
		{
			// Paths are compared case-insensitively, so "C:\Sup\" and "c:\sup\" count as the same
			// entry.
			return !(lstPaths.Count > 0 && lstPaths.Any(strThis => strThis.ToUpper() == strPath.ToUpper()));
		}

		/// <summary>
		/// AutoCAD Version
		/// </summary>
		public static string AcadVer
		{
			get
			{
				return _AcadVer;
			}
		}
		/// <summary>
		/// Rückgabe des AutoCAD-Mainwindow-Windowsobjekt
		/// </summary>
		public static Autodesk.AutoCAD.Windows.Window AcadWin
		{
			get
			{
				return Autodesk.AutoCAD.ApplicationServices.Application.MainWindow;
			}
		}
		/// <summary>
		/// Rückgabe des aktuellen AutoCAD-Pfad
		/// </summary>
		public static string AcadWorkPath
		{
			get
			{
				string strPath = Directory.GetCurrentDirectory();
				return string.IsNullOrEmpty(strPath) ? strPath : FileSystem.EndWithBackslash(strPath);
			}
		}

		/// <summary>
		/// metrisch/imperial  (=AutoCAD-Variable: MEASUREMENT)
		/// </summary>
		public static bool AcadUsesIsometric
		{
			get
			{
				// The value is cast straight to short, so MEASUREMENT must come back as a short; 1
				// means the drawing is metric.
				return (short)SysVar.Get("MEASUREMENT") == 1;
			}
		}

		/// <summary>
		/// Rückgabe Hostapplikation ist AutoCAD
		/// </summary>
		public static bool IsAcad
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Rückgabe Hostapplikation ist BricsCAD
		/// </summary>
		public static bool IsBcad
		{
			get
			{
				return false;
			}
		}
		#endregion
		/// <summary>
		/// Setze den Focus auf AutoCAD
		/// </summary>
		public static void SetFocusToAutoCAD()
		{
			Windows.SetFocusToPointer(AcadIntPtr);
		}
		/// <summary>
		/// Setze den Text in die Hauptfensterzeile
		/// </summary>
		/// <param name="strTitle"></param>
		public static void SetAcadCaption(string strTitle)
		{
			AcadWin.Text = strTitle;
		}
		#region Methoden

		/// <summary>
		/// Gibt das aktive Farbschema zurück
		/// </summary>
		/// <returns></returns>
		public static DisplayTheme GetActiveTheme()
		{
			// A theme file is chosen from the install folder; the dark one is used only from
			// release 20 on and when COLORTHEME is 0.
			string strFile = AcadRel >= 20 && ActiveTheme == Autodesk.AutoCAD.Internal.ColorThemeEnum.Dark ? "DarkTheme.xbel" : "LightTheme.xbel";
			return DisplayTheme.FromFile(Path.Combine(AcadInstallPath, "Themes", strFile));
		}
		/// <summary>
		/// Rückgabe eines Pfades für eine Datei
		/// </summary>
		/// <param name="strFile"></param>
		/// <returns></returns>
		public static string FindFile(string strFile)
		{
			string strResult = null;
			try
			{
				// Any exception from the host search is swallowed, and null is returned for a file
				// that cannot be found or searched.
				strResult = HostApplicationServices.Current.FindFile(strFile, Docs.CurrentDb, FindFileHint.Default);
			}
			catch
			{
			}
			return strResult;
		}
		/// <summary>
		/// Standard-Bubble-Window
		/// </summary>
		/// <param name="title"></param>
		/// <param name="text1"></param>
		/// <param name="text2"></param>
		/// <param name="icon"></param>
		/// <param name="linkText"></param>
		/// <param name="url"></param>
		public static void ShowBubble(string title, string text1, string text2 = null, Autodesk.AutoCAD.Windows.IconType icon = Autodesk.AutoCAD.Windows.IconType.Information, string linkText = null, string url = null)
		{
			Autodesk.AutoCAD.Windows.TrayItemBubbleWindow btw = new Autodesk.AutoCAD.Windows.TrayItemBubbleWindow
			{
				Title = title,
				Text = text1,
				Text2 = text2,
				HyperText = linkText,
				HyperLink = url,
				IconType = icon
			};

			// TrayItem wird dem Kollektionsobjekt hinzugefügt
			Autodesk.AutoCAD.Windows.TrayItem ti = new Autodesk.AutoCAD.Windows.TrayItem
			{
				ToolTipText = ScProduct.ScProductCaption,
				Icon = Properties.Resources.icoProduct
			};
			// A new tray item is added for each call; it stays in the status bar until the bubble
			// raises Closed.
			Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.TrayItems.Add(ti);

			// Bubble-Window wird angezeigt
			ti.ShowBubbleWindow(btw);
			Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.Update();

			// nach Schließen des Bubbles löschen
			btw.Closed += (sender, e) =>
			{
				try
				{
					Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.TrayItems.Remove(ti);
					Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.Update();
				}
				catch
				{
				}
			};
		}

		#endregion
	}
}
