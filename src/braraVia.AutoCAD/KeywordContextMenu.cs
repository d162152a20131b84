/*
 * Shows a WinForms context menu of command keywords at the cursor; clicking an item sends its
 * keyword to the current document as command input. The constructor registers a native
 * window-message filter with AutoCAD, so a mouse click outside the menu or the Escape key closes
 * it, and Dispose removes the same delegate. ShowCurrent reuses one static instance by replacing
 * its items, and CloseCurrent disposes it. Icons come from a table built once and are looked up by
 * the upper-cased keyword.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using braraVia.Common;

namespace braraVia.AutoCAD
{
   public class KeywordContextMenu
   {
      private ContextMenuStrip _ContextMenu;

      /// <summary>
      /// Cdecl delegate matching the native filter callback, which receives the message by
      /// reference.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      delegate int WindowHookProc(ref Message msgWinForm);

      [DllImport("AcCore.dll", EntryPoint = "?acedRegisterFilterWinMsg@@YA_NQ6A_NPAUtagMSG@@@Z@Z", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
      private static extern int acedRegisterFilterWinMsgx86(WindowHookProc evtCallBackFunc);
      [DllImport("AcCore.dll", EntryPoint = "?acedRegisterFilterWinMsg@@YA_NQ6A_NPEAUtagMSG@@@Z@Z", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
      private static extern int acedRegisterFilterWinMsgx64(WindowHookProc evtCallBackFunc);

      [DllImport("AcCore.dll", EntryPoint = "?acedRemoveFilterWinMsg@@YA_NQ6A_NPAUtagMSG@@@Z@Z", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
      private static extern int acedRemoveFilterWinMsgx86(WindowHookProc evtCallBackFunc);
      [DllImport("AcCore.dll", EntryPoint = "?acedRemoveFilterWinMsg@@YA_NQ6A_NPEAUtagMSG@@@Z@Z", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
      private static extern int acedRemoveFilterWinMsgx64(WindowHookProc evtCallBackFunc);

      /// <summary>
      /// Returns 0 on every path; it only closes the menu as a side effect. The bounds test is
      /// inclusive, so with Left 100 and Width 50 a click at X 100 to 150 counts as inside and
      /// leaves the menu open.
      /// </summary>
      private int WindowsHook(ref Message msgWinForm)
      {
         // mousedown

         if (msgWinForm.Msg == 0x0201 || msgWinForm.Msg == 0x0204)
         {
            // kontextmenü ist sichtbar

            if (_ContextMenu.Visible)
            {
               Point p = Cursor.Position;

               // klick auf menu, menu ist sichtbar

               if (_ContextMenu.Left <= p.X && p.X <= _ContextMenu.Left + _ContextMenu.Width &&
                   _ContextMenu.Top <= p.Y  && p.Y <= _ContextMenu.Top + _ContextMenu.Height)
               {
                  return 0;
               }

               // klick irgendwo, menu ist sichtbar

               else
               {
                  _ContextMenu.Close();
               }
            }
         }

         // ESC drücken

         else if (msgWinForm.Msg == 0x100)
         {
            // WParam carries the key code of the pressed key.
            if ((Int32)msgWinForm.WParam == 0x1B)
            {
               _ContextMenu.Close();
            }
         }
         return 0;
      }

      /// <summary>
      /// Keeping the delegate in a field stops it from being garbage collected while native code
      /// holds it, and Dispose passes this same instance to remove the filter.
      /// </summary>
      WindowHookProc evtCallBackFunc = null;

      /// <summary>
      /// Erstellt ein neues Kontextmenü
      /// </summary>
      public KeywordContextMenu(IEnumerable<string> lstStrings)
      {
         // Items are filled before the filter is registered, so the hook always finds an existing
         // menu.
         _ContextMenu = new ContextMenuStrip();

         Add(lstStrings);

         evtCallBackFunc = new WindowHookProc(WindowsHook);

         // Each branch binds the native export under the name mangling of its platform.
         if (OS.Is64Bit) acedRegisterFilterWinMsgx64(evtCallBackFunc);
         else            acedRegisterFilterWinMsgx86(evtCallBackFunc);
      }

      private static void OnMenuItemClick(object sender, EventArgs e)
      {
         // The Tag always holds the keyword string set in Add.
         ToolStripMenuItem item = (ToolStripMenuItem)sender;

         // Eingabe simulieren

         string strInput = item.Tag.ToString();
         // The keyword is sent with a leading control character and a trailing carriage return so
         // it runs as input in the current command; the three false flags go unchanged to
         // SendStringToExecute.
         Docs.CurrentDoc.SendStringToExecute(((char)20).ToString() + strInput + "\r", false, false, false);
      }

      /// <summary>
      /// Ergänzt den KeywordContextMenu um neue Einträge
      /// </summary>
      private void Add(IEnumerable<string> lstStrings)
      {
         foreach (var strKeyword in lstStrings)
         {
            // An empty string or "-" becomes a separator; {"POLAR","-","ABSTAND"} gives item,
            // separator, item.
            if (strKeyword == "" || strKeyword == "-")
            {
               _ContextMenu.Items.Add(new ToolStripSeparator());
            }
            else
            {
               // The icon is null for keywords missing from the table, so the item then shows text
               // only.
               ToolStripMenuItem kontextItem = new ToolStripMenuItem(strKeyword, GetIcon(strKeyword), OnMenuItemClick);
               kontextItem.Tag = strKeyword;

               _ContextMenu.Items.Add(kontextItem);
            }
         }
      }

      /// <summary>
      /// Close Contextmenue
      /// </summary>
      public void Close()
      {
         if (_ContextMenu.Visible)
            _ContextMenu.Close();
      }

      /// <summary>
      /// DisposeContextmenue
      /// </summary>
      public void Dispose()
      {
         // Order: close if visible, dispose the strip, unregister the filter with the stored
         // delegate, then drop the reference.
         if (_ContextMenu.Visible)
            _ContextMenu.Close();

         _ContextMenu.Dispose();

         if (OS.Is64Bit) acedRemoveFilterWinMsgx64(evtCallBackFunc);
         else            acedRemoveFilterWinMsgx86(evtCallBackFunc);

         evtCallBackFunc = null;
      }

      /// <summary>
      /// zeigt die Contextmenu an
      /// </summary>
      public void Show()
      {
         // A menu with no entries at all is not shown; separators count as entries.
         if (_ContextMenu.Items.Count > 0)
         {
            _ContextMenu.Show(Cursor.Position);
         }
      }

      /// <summary>
      /// Single shared instance used by ShowCurrent, CloseCurrent and IsCurrentVisible.
      /// </summary>
      private static KeywordContextMenu _Current = null;

      /// <summary>
      /// Liefert zurück, ob das aktuelle Kontextmenü sichtbar ist
      /// </summary>
      public static bool IsCurrentVisible
      {
         get
         {
            return (_Current != null && _Current._ContextMenu.Visible);
         }
      }

      /// <summary>
      /// Erzeugt bzw. aktualisiert das aktuelle Kontextmenü und zeigt es an
      /// </summary>
      public static void ShowCurrent(IEnumerable<string> lstItems)
      {
         // neu anlegen

         if (_Current == null)
            _Current = new KeywordContextMenu(lstItems);

         else
         {
            // An existing instance is refilled rather than recreated, so its message filter stays
            // registered.
            _Current._ContextMenu.Items.Clear();
            _Current.Add(lstItems);
         }

         _Current.Show();
      }

      /// <summary>
      /// schließt das aktuelle Kontextmenü
      /// </summary>
      public static void CloseCurrent()
      {
         if (_Current != null)
         {
            // Disposing also unregisters the filter; the next ShowCurrent builds a new instance.
            _Current.Dispose();
            _Current = null;
         }
      }

      /// <summary>
      /// Built once when the type is first used; a duplicate key would make Hashtable.Add throw
      /// during that initialisation.
      /// </summary>
      private static Hashtable _Icons = GetIcons();

      /// <summary>
      /// Liest die Icons aus den Ressourcen
      /// </summary>
      private static Hashtable GetIcons()
      {
         Hashtable hTab = new Hashtable();

         // Keys are upper case, matching GetIcon, which upper-cases the keyword before lookup, so
         // "polar" finds "POLAR".
         hTab.Add("AUSGANGSPUNKT",    ImageFile.GetNet10Bitmap("icoSurveyTool_bytes"));
         hTab.Add("BEZUGSPUNKT",      ImageFile.GetNet10Bitmap("icoSurveyPoint_bytes"));

         hTab.Add("POLAR",            ImageFile.GetNet10Bitmap("icoPointPolar_bytes"));
         hTab.Add("VORWÄRTS",         ImageFile.GetNet10Bitmap("icoPointForward_bytes"));
         hTab.Add("RÜCKWÄRTS",        ImageFile.GetNet10Bitmap("icoPointBackward_bytes"));

         hTab.Add("ABSTAND",          ImageFile.GetNet10Bitmap("icoDist_bytes"));

         hTab.Add("PUNKT",            ImageFile.GetNet10Bitmap("icoDot_bytes"));

         hTab.Add("REGENERIEREN",     ImageFile.GetNet10Bitmap("icoRegen_bytes"));
         hTab.Add("NEUZEICHNEN",      ImageFile.GetNet10Bitmap("icoRedraw_bytes"));
         hTab.Add("ZURÜCK",           ImageFile.GetNet10Bitmap("icoUndo_bytes"));

         hTab.Add("EIGENSCHAFTEN",    ImageFile.GetNet10Bitmap("icoSettings_bytes"));
         hTab.Add("WARTEN",           ImageFile.GetNet10Bitmap("icoTime_bytes"));

         hTab.Add("SCHLIEßEN",        ImageFile.GetNet10Bitmap("icoPlineClose_bytes"));

         hTab.Add("BOGEN",            ImageFile.GetNet10Bitmap("icoArc_bytes"));
         hTab.Add("VERFOLGEN",        ImageFile.GetNet10Bitmap("icoPlineFollower_bytes"));
         hTab.Add("ZENTRUM",          ImageFile.GetNet10Bitmap("icoCenter_bytes"));
         hTab.Add("WECHSELN",         ImageFile.GetNet10Bitmap("icoReverseSegment_bytes"));
         hTab.Add("TANGENTIAL",       ImageFile.GetNet10Bitmap("icoArcTangential_bytes"));
         hTab.Add("ABRUNDEN",         ImageFile.GetNet10Bitmap("icoArcFillet_bytes"));

         hTab.Add("FESTPUNKT",        ImageFile.GetNet10Bitmap("icoArc3P_bytes"));
         hTab.Add("RADIUS",           ImageFile.GetNet10Bitmap("icoArcRadius_bytes"));
         hTab.Add("BOGENENDE",        ImageFile.GetNet10Bitmap("icoArcBulge_bytes"));
         hTab.Add("GERADE",           ImageFile.GetNet10Bitmap("icoArcLine_bytes"));
         return hTab;
      }

      private static Image GetIcon(string strKey)
      {
         // The stored value is read as an Icon and converted to an Image via
         // ImageFile.RessourceImage; unknown keys give null.
         if (_Icons.ContainsKey(strKey.ToUpper()))
         {
            return ImageFile.RessourceImage(_Icons[strKey.ToUpper()] as Icon);
         }
         else
         {
            return null;
         }
      }
   }
}
