/*
 * Keeps one AutoCAD PaletteSet that hosts a single XOverviewControl in static fields. Show builds
 * the palette on the first call, or again if an earlier build never completed, and reuses it
 * afterwards. Redraw forces the palette and control to lay out again. ReRead forwards to the
 * control, so it needs Show to have run first. OnQuitCommand stops the control's automatic refresh
 * when AutoCAD's QUIT command starts.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Windows;
using braraVia.Common;
using System;
using System.Drawing;

namespace braraVia.SelraTix.XPlanGML
{
  internal static class XOverviewPalette
  {
    /// <summary>
    /// A fixed Guid lets AutoCAD recognise this palette set across sessions.
    /// </summary>
    private static readonly Guid oGuid = new Guid("B0847D5A-E9F5-4712-A99B-9008D05C30CF");
    
    private static PaletteSet _Palette;

    private static Palette _Current;

    private static XOverviewControl _Control;

    /// <summary>
    /// Becomes true only at the end of a full Show build; while it is false, Visible reports false
    /// and Show builds again.
    /// </summary>
    private static bool _Init = false;

    public static bool KeepFocus
    {
      get
      {
        return _Palette != null ? _Palette.KeepFocus : false;
      }
      set
      {
        // Changing the value hides and reshows the palette; nothing happens when there is no
        // palette or the value is unchanged.
        if (_Palette != null && _Palette.KeepFocus != value)
        {
          _Palette.KeepFocus = value;
          _Palette.Visible = false;
          _Palette.Visible = true;
        }
      }
    }
    
    public static bool Visible
    {
      get 
      {
        return (_Palette != null && _Init) ? _Palette.Visible : false;
      }
      set 
      {
        if (_Palette != null)
          _Palette.Visible = value;
      }
    }

    /// <summary>
    /// _Control is created in Show, so both ReRead overloads require Show to have run.
    /// </summary>
    public static void ReRead()
    {
      _Control.ReReadAsync();
    }

    public static void ReRead(ObjectId obj)
    {
      _Control.ReRead(obj);
    }

    public static void Redraw()
    {
      // Nothing happens before Show has created the palette.
      if (_Palette != null)
      {
        // The palette is undocked and docking is disabled, so the roll-up check below always
        // applies and auto roll-up is switched off.
        _Palette.Dock = DockSides.None;
        _Palette.DockEnabled = DockSides.None;
        if (_Palette.Dock == DockSides.None)
          _Palette.AutoRollUp = false;
        _Palette.Visible = false;
        _Palette.Visible = true;
        _Palette.RecalculateDockSiteLayout();
        // Shrinking by one pixel and growing back, for example 700×300 to 699×299 and back, makes
        // the control refill the palette after its Dock is set to Fill.
        _Palette.Size = _Palette.Size - new System.Drawing.Size(1, 1);
        _Control.Dock = System.Windows.Forms.DockStyle.Fill;
        _Palette.Size = _Palette.Size + new System.Drawing.Size(1, 1);
      }
    }
    
    public static void Show()
    {
      // Both fields are reset and a new palette set is built whenever none exists or the last
      // build did not reach the end.
      if (_Palette == null || !_Init)
      {
        _Init = false;
        _Palette = new PaletteSet("XPlanGMLOverview", "xplanung_export_objects", oGuid);
        _Palette.Icon = ImageFile.GetNet10Icon("icoProduct_bytes");
        _Palette.Name = "XPlanGML - Übersicht";
        _Palette.Style = PaletteSetStyles.ShowPropertiesMenu | PaletteSetStyles.ShowAutoHideButton |
                         PaletteSetStyles.ShowCloseButton;
        _Palette.MinimumSize = new Size(700, 300);
        _Palette.KeepFocus = false;
        _Palette.TitleBarLocation = PaletteSetTitleBarLocation.Left;
        _Palette.Dock = DockSides.None;
        _Palette.DockEnabled = DockSides.None;
        _Palette.Visible = true;
        _Control = new XOverviewControl();
        _Current = _Palette.Add("XPlanGML - Übersicht", _Control);
        _Control.InitializeContent(false);
        // Refresh starts here; within this class only OnQuitCommand stops it.
        _Control.StartAutomaticRefresh();
        _Control.Update();
        _Control.ResumeLayout(true);
        XOverviewPalette.Redraw();
        // Set last, so a build that throws before this point is redone on the next call.
        _Init = true;
      }
      else
      {
        // On reuse, the icon and name are set again before the palette is shown and redrawn.
        _Palette.Icon = ImageFile.GetNet10Icon("icoProduct_bytes");
        _Palette.Name = "XPlanGML - Übersicht";
        _Palette.Visible = true;
        Redraw();
      }
    }

    private static void OnQuitCommand(object sender, CommandEventArgs e)
    {
      if (e.GlobalCommandName == "QUIT")
      {
        _Control.StopAutomaticRefresh();
      }
    }
        
    /// <summary>
    /// The handler is kept in a static delegate field so that the same instance can be passed to
    /// the command events.
    /// </summary>
    private static CommandEventHandler _OnQuitCommand = OnQuitCommand;
  }
}
