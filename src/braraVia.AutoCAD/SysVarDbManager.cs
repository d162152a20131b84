/*
 * A WPF window for browsing and editing a SQLite table of AutoCAD system variables, sorted into
 * groups, with each variable's HTML description shown in a browser preview. Groups and variables
 * are loaded from the database on first access through Groups and Variables. VariablesView then
 * filters the loaded variables in memory by the group chosen in lstGroups, while the search box,
 * the free filter text and the editable checkbox narrow the rows in SQL each time ReadVariables
 * runs again. Committed grid rows and HTML edits are written back at once, and selected rows are
 * dragged onto a group list item to move them into that group. Variable values can also be
 * exported to and imported from an XML .svar file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

using Microsoft.Win32;

using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

using Kernel = braraVia.AutoCAD.AcadApp;

namespace braraVia.AutoCAD
{
  public partial class SysVarDbManager : Window
  {
    /// <summary>
    /// Stays true until OnShow has selected the first group; while it is true, ReadVariables
    /// ignores all filter controls, so the first load, which the constructor triggers, is
    /// unfiltered.
    /// </summary>
    private bool _Initializing = true;
    /// <summary>
    /// Data format key under which dragged grid selections are stored; OnDrag and OnDrop react only
    /// to drag data that carries this key.
    /// </summary>
    private const string _DataKey = "SysVarManager";
    /// <summary>
    /// Grid-relative position of the last left-button press; DataGrid_MouseIsDragging measures
    /// movement from it, and OnDrop resets it to the origin.
    /// </summary>
    private Point _LastMouseDown;
    /// <summary>
    /// True while a cell is in edit mode, so that OnMouseMove does not start a row drag while text
    /// is being selected inside a cell.
    /// </summary>
    private bool _Editing = false;
    /// <summary>
    /// Id of the last previewed variable and id of the group FilterMethod currently applies;
    /// comparing against them skips needless preview reloads and view refreshes.
    /// </summary>
    int nLastVar = 0, nLastGroup = 0;
    private bool _UpdateNeeded;
    private ObservableCollection<SysVarGroup> _Groups;
    private ObservableCollection<SysVar> _Variables;
    private ICollectionView _VariablesView;
    /// <summary>
    /// Grid selection as it was at the moment of the mouse press; OnMouseDown restores it so that
    /// clicking an already selected row keeps the whole multi-row selection for dragging.
    /// </summary>
    private List<SysVar> _LastSelection = new List<SysVar>();

    /// <summary>
    /// Reading Variables here loads them from the database, then one checkbox column is added for
    /// each release key of the first variable; if there are no variables, or the first has no
    /// releases, no release columns are added.
    /// </summary>
    public SysVarDbManager()
    {
      _UpdateNeeded = SysVar.UpdateStructureRequired;
      InitializeComponent();

      if (Variables.Count > 0 && Variables[0].Releases.Count > 0)
      {
        foreach (var strRel in Variables[0].Releases.Keys)
          AddRelease(strRel);
      }
    }

    /// <summary>
    /// Reads every SYSTYP row, sorted by name; on any database error the message is shown and the
    /// rows read so far are returned, so callers always get a list, possibly empty.
    /// </summary>
    public static IEnumerable<SysVarDataType> DataTypes
    {
      get
      {
        List<SysVarDataType> oList = new List<SysVarDataType>();
        try
        {
          using (SQLiteConnection conn = SysVar.Connection)
          {
            conn.Open();
            using (IDbTransaction tra = conn.BeginTransaction(IsolationLevel.ReadCommitted))
            {
              using (IDbCommand cmd = conn.CreateCommand())
              {
                cmd.CommandText = "select ID,NAME from SYSTYP order by NAME";
                using (IDataReader reader = cmd.ExecuteReader())
                {
                  while (reader.Read())
                    oList.Add(new SysVarDataType(reader.GetInt32(0), reader.GetString(1)));
                }
              }
            }
            conn.Close();
          }
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.Message);
        }
        return oList;
      }
    }
    /// <summary>
    /// Same read pattern as DataTypes, returning each distinct VAL_SAVE value as text, sorted, for
    /// use as a choice list.
    /// </summary>
    public static IEnumerable<string> ValueDest
    {
      get
      {
        List<string> oList = new List<string>();
        try
        {
          using (SQLiteConnection conn = SysVar.Connection)
          {
            conn.Open();
            using (IDbTransaction tra = conn.BeginTransaction(IsolationLevel.ReadCommitted))
            {
              using (IDbCommand cmd = conn.CreateCommand())
              {
                cmd.CommandText = "select distinct VAL_SAVE from SYSVAR order by VAL_SAVE";
                using (IDataReader reader = cmd.ExecuteReader())
                {
                  while (reader.Read())
                  {
                    object objVal = reader.GetValue(0);
                    oList.Add(objVal == null ? null : objVal.ToString());
                  }
                }
              }
            }
            conn.Close();
          }
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.Message);
        }
        return oList;
      }
    }
    /// <summary>
    /// Same read pattern as ValueDest, but over the distinct VAL_TYPE values.
    /// </summary>
    public static IEnumerable<string> ValueTypes
    {
      get
      {
        List<string> oList = new List<string>();
        try
        {
          using (SQLiteConnection conn = SysVar.Connection)
          {
            conn.Open();
            using (IDbTransaction tra = conn.BeginTransaction(IsolationLevel.ReadCommitted))
            {
              using (IDbCommand cmd = conn.CreateCommand())
              {
                cmd.CommandText = "select distinct VAL_TYPE from SYSVAR order by VAL_TYPE";
                using (IDataReader reader = cmd.ExecuteReader())
                {
                  while (reader.Read())
                  {
                    object objVal = reader.GetValue(0);
                    oList.Add(objVal == null ? null : objVal.ToString());
                  }
                }
              }
            }
            conn.Close();
          }
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.Message);
        }
        return oList;
      }
    }
    /// <summary>
    /// Ten fixed columns come first, so release columns start at ordinal 10; for example, releases
    /// R1 and R2 give "...,VAL_SAVE,R1, R2 from SYSVAR".
    /// </summary>
    private string CommandText
    {
      get
      {
        StringBuilder strRet = new StringBuilder();
        strRet.Append("select ID,PARENT_ID,VARNAME,DESCRIPT,HTML,READ_ONLY,DTYPE,VAL_TYPE,VAL_INIT,VAL_SAVE,");
        strRet.Append(string.Join(", ", SysVar.SupportedReleases));
        strRet.Append(" from SYSVAR");
        return strRet.ToString();
      }
    }
    public bool UpdateNeeded { get { return _UpdateNeeded; } set { _UpdateNeeded = value; } }
    /// <summary>
    /// The getter falls back to SysVarGroup.Root when nothing is selected, so callers never get
    /// null; the setter clears the selection when the value is not in the list.
    /// </summary>
    public SysVarGroup SelectedGroup { get { return lstGroups.SelectedItem != null ? (SysVarGroup)lstGroups.SelectedItem : SysVarGroup.Root; } set { lstGroups.SelectedItem = lstGroups.Items.Contains(value) ? value : null; } }
    /// <summary>
    /// Returns the selected group's description, or an empty string when no group is selected or
    /// its description is null or empty.
    /// </summary>
    public string SelectedDescription
    {
      get
      {
        object objGroup = lstGroups.SelectedItem;
        if (objGroup != null && objGroup is SysVarGroup && !string.IsNullOrEmpty(((SysVarGroup)objGroup).Description))
          return ((SysVarGroup)objGroup).Description;
        return string.Empty;
      }
    }
    /// <summary>
    /// Created and filled on first access; ReadGroups writes to _Groups directly, so it depends on
    /// this getter having created the collection first.
    /// </summary>
    [Browsable(false)]
    public ObservableCollection<SysVarGroup> Groups { get    { if (_Groups == null) {
                                                               _Groups = new ObservableCollection<SysVarGroup>  (); ReadGroups ();              }
                                                           return _Groups; } }
    /// <summary>
    /// Same lazy pattern; the first access, from the constructor, runs the initial unfiltered query
    /// because _Initializing is still true.
    /// </summary>
    public   ObservableCollection<SysVar>      Variables { get    { if (_Variables == null) {
                                                              _Variables = new ObservableCollection<SysVar>     (); ReadVariables ();          }
                                                          return _Variables; }     }
    /// <summary>
    /// Built once over Variables with FilterMethod attached; later group changes call Refresh on it
    /// instead of building a new view.
    /// </summary>
    public  ICollectionView VariablesView    { get { if (_VariablesView == null) { _VariablesView = CollectionViewSource.GetDefaultView(Variables); _VariablesView.Filter = FilterMethod; } return _VariablesView; }     }
    /// <summary>
    /// The column binds the whole Releases collection and passes the release name as converter
    /// parameter, so each column reads and writes its own release entry; PropertyChanged writes the
    /// value on every click instead of when the cell loses focus.
    /// </summary>
    private void    AddRelease (string strRel)
    {
      DataGridCheckBoxColumn oCol = new DataGridCheckBoxColumn ();
      oCol.Header                 = strRel;
      Binding        oBin         = new Binding("Releases");
      oBin.Converter              = new ReleaseSupportedConverter();
      oBin.ConverterParameter     = strRel;
      oBin.Mode                   = BindingMode.TwoWay;
      oBin.UpdateSourceTrigger    = UpdateSourceTrigger.PropertyChanged;
      oCol.Binding                = oBin;
      oCol.Width                  = 50;
      grdVars.Columns.Add (oCol);
    }
    /// <summary>
    /// Groups[0] is always Root because ReadGroups adds it first, so choosing Root shows every
    /// variable; otherwise only variables whose Parent equals the chosen id pass, e.g. nLastGroup 3
    /// keeps just Parent == 3.
    /// </summary>
    private bool    FilterMethod          (object   oVal)
    {
      return (oVal is SysVar && (nLastGroup == Groups[0].Id || ((SysVar)oVal).Parent == nLastGroup));
    }
    /// <summary>
    /// Root is added before the database rows, which are sorted by name ignoring case; rows for
    /// which CreateFromReader returns null are skipped, and on error the list keeps Root plus the
    /// rows read before the failure.
    /// </summary>
    private void    ReadGroups                                       ()
    {
      _Groups.Clear                                                  (               );
      _Groups.Add                                                    (SysVarGroup.Root);
      try
      {
        using (SQLiteConnection conn                                 = SysVar.Connection)
        {
          conn.Open                                                  (                       );
          using (IDbTransaction tra                                  = conn.BeginTransaction(IsolationLevel.ReadCommitted))
          {
            using (IDbCommand cmd                                    = conn.CreateCommand())
            {
              cmd.CommandText                                        = "select id, name, description from syskat order by upper(name)";
              using (IDataReader reader                              = cmd.ExecuteReader(  ))
              {
                while (                               reader.Read  (                     ))
                {
                  SysVarGroup oElem                                  = SysVarGroup.CreateFromReader(reader);
                  if (oElem != null)
                      _Groups.Add(oElem);
                }
              }
            }
          }
          conn.Close                                                 (                       );
        }
      }
      catch (Exception ex)
      { MessageBox.Show                                              (ex.Message             ); }
    }
    /// <summary>
    /// Rebuilds Variables from the database, with a WHERE clause made of up to three optional parts
    /// joined by AND; without any of them the whole table is read.
    /// </summary>
    private void    ReadVariables                                    ()
    {
      _Variables.Clear();

      StringBuilder oFilter = new StringBuilder();
      List<string> oSearchVals = new List<string>();
      if (!_Initializing)
      {
        // The filter text is appended as it is, as an SQL condition on SYSVAR columns;
        // OnFilterLastItems fills it with an expression over release columns.
        if (!string.IsNullOrEmpty(edtFilter.Text))
          oFilter.Append(edtFilter.Text);
        if (!string.IsNullOrEmpty(edtSearch.Text))
        {
          // Search text is uppercased and split on space, plus or ampersand, and each word gets
          // its own parameter matched against name or description, with the words OR-combined;
          // "grid snap" gives @search0 = "%GRID%" and @search1 = "%SNAP%".
          string[] arrSearchVals  = edtSearch.Text.ToUpper().Split(new char[] { ' ', '+', '&' }, StringSplitOptions.RemoveEmptyEntries);
          string strConvertsValue = string.Join(" OR ",
                                                arrSearchVals.Select((sval, nIdx) => "upper(VARNAME) like @search" + nIdx + " or upper(DESCRIPT) like @search" + nIdx));
          oSearchVals.AddRange(arrSearchVals);
          if (oFilter.Length > 0)
            oFilter.Append(" AND ");
          oFilter.Append("(" + strConvertsValue + ")");
        }
        if (chbEditable.IsChecked.HasValue && chbEditable.IsChecked.Value)
        {
          if (oFilter.Length > 0)
            oFilter.Append(" AND ");
          oFilter.Append("not READ_ONLY");
        }
      }

      try
      {
        using (SQLiteConnection conn = SysVar.Connection)
        {
          conn.Open();
          using (IDbTransaction tra = conn.BeginTransaction(IsolationLevel.ReadCommitted))
          {
            using (IDbCommand cmd = conn.CreateCommand())
            {
              // Ordering by name and then id keeps rows with the same name in a stable order.
              cmd.CommandText = CommandText + (oFilter.Length == 0 ? string.Empty : " where " + oFilter.ToString()) + " order by VARNAME,ID";
              // Parameter names must match the @searchN placeholders built above, so both use the
              // same index into the word list.
              for (int nIdx = 0; nIdx < oSearchVals.Count; nIdx++)
              {
                IDbDataParameter oParam = cmd.CreateParameter();
                oParam.ParameterName = "@search" + nIdx;
                oParam.Value = "%" + oSearchVals[nIdx] + "%";
                cmd.Parameters.Add(oParam);
              }
              using (IDataReader reader = cmd.ExecuteReader())
              {
                while (reader.Read())
                {
                  SysVar oVar = SysVar.CreateFromReader(reader);
                  if (oVar != null)
                    _Variables.Add(oVar);
                }
              }
            }
          }
          conn.Close();
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
    }
    /// <summary>
    /// Without an argument, the grid's selected row is previewed; with nothing selected, a blank
    /// page is shown.
    /// </summary>
    public void UpdatePreview(SysVar oVar = null)
    {
      if (oVar == null && grdVars.SelectedItem != null)
        oVar = (SysVar)grdVars.SelectedItem;
      if (oVar != null)
        wbHtml.NavigateToString(oVar.GetWebDocument());
      else
        wbHtml.Navigate("about:blank");
    }
    /// <summary>
    /// Selecting the first group, Root, fires OnSelectedFilterChanged while _Initializing is still
    /// true; after that, later ReadVariables calls apply the filter controls.
    /// </summary>
    private void OnShow(object sender, RoutedEventArgs e)
    {
      _Initializing = true;
      lstGroups.SelectedItem = Groups[0];
      _Initializing = false;
    }
    /// <summary>
    /// Inserts an empty SYSVAR row first so that the new grid row carries a real database id; after
    /// the commit, last_insert_rowid is read on the same connection, which is where SQLite keeps
    /// it. If no positive key comes back, NewItem is left unset.
    /// </summary>
    private void NewItemAdded(object sender, AddingNewItemEventArgs e)
    {
      int nKey = -1;
      try
      {
        using (SQLiteConnection conn = SysVar.Connection)
        {
          conn.Open();
          using (SQLiteTransaction tra = conn.BeginTransaction())
          {
            using (SQLiteCommand cmd = new SQLiteCommand("insert into SYSVAR (VARNAME) VALUES ('')", conn, tra))
            {
              nKey = cmd.ExecuteNonQuery();
            }
            tra.Commit();
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
              cmd.CommandText = "SELECT last_insert_rowid()";
              using (SQLiteDataReader reader = cmd.ExecuteReader())
              {
                if (reader != null && reader.HasRows)
                  while (reader.Read())
                    nKey = reader.GetInt32(0);
              }
            }
          }
          conn.Close();
        }
        if (nKey > 0)
        {
          SysVar oVar = new SysVar() { Id = nKey };
          e.NewItem = oVar;
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
    }
    /// <summary>
    /// Only committed row edits are saved; a cancelled edit leaves the database untouched.
    /// </summary>
    private void ItemEdited(object sender, DataGridRowEditEndingEventArgs e)
    {
      if (e.EditAction == DataGridEditAction.Commit)
      {
        SysVar oVar = (SysVar)e.Row.Item;
        oVar.Save();
      }
    }
    /// <summary>
    /// The preview is reloaded only when the selected variable's id differs from the one last
    /// previewed.
    /// </summary>
    private void SelectedSysVarChanged(object sender, SelectionChangedEventArgs e)
    {
      if (grdVars.SelectedItem != null)
      {
        SysVar oVar = (SysVar)grdVars.SelectedItem;
        if (nLastVar != oVar.Id)
        {
          nLastVar = oVar.Id;
          UpdatePreview(oVar);
        }
      }
    }
    private void OnBeginEdit(object sender, DataGridBeginningEditEventArgs e)
    {
      _Editing = true;
    }
    private void OnEndEdit(object sender, DataGridCellEditEndingEventArgs e)
    {
      _Editing = false;
    }
    /// <summary>
    /// nLastGroup must be assigned before Refresh, because FilterMethod reads it for every item.
    /// </summary>
    private void OnSelectedFilterChanged(object sender, SelectionChangedEventArgs e)
    {
      if (nLastGroup != SelectedGroup.Id)
      {
        nLastGroup = SelectedGroup.Id;
        VariablesView.Refresh();
      }
    }
    /// <summary>
    /// Writes only the HTML column of the selected variable; on error the message is shown and the
    /// preview is not reloaded. InsertTag and OnHtmlTA call it with null arguments after each
    /// change.
    /// </summary>
    private void SaveVariable(object sender, RoutedEventArgs e)
    {
      if (grdVars.SelectedItem != null)
      {
        SysVar oVar = (SysVar)grdVars.SelectedItem;
        string strError;
        braraVia.ADO.SQLite.Update(braraVia.AutoCAD.SysVar.DatabaseFile, "SYSVAR", "ID", oVar.Id, "HTML", oVar.Html, out strError);
        if (!string.IsNullOrEmpty(strError))
        {
          MessageBox.Show("Update war nicht erfolgreich: " + strError);
          return;
        }
        UpdatePreview();
      }
    }
    private void PreviewHelp(object sender, RoutedEventArgs e)
    {
      UpdatePreview();
    }
    /// <summary>
    /// F5 reloads the HTML preview and marks the key as handled.
    /// </summary>
    private void OnRefresh(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.F5)
      {
        PreviewHelp(sender, e);
        e.Handled = true;
      }
    }
    /// <summary>
    /// Only when UpdateStructure reports a change is a column for the current release added, the
    /// variables re-read and pbUpdate hidden; failures are shown as an error box.
    /// </summary>
    private void OnStructureUpdate(object sender, RoutedEventArgs e)
    {
      try
      {
        if (SysVar.UpdateStructure())
        {
          AddRelease(SysVar.CurrentReleaseFieldName);
          ReadVariables();
          grdVars.Items.Refresh();
          pbUpdate.Visibility = Visibility.Collapsed;
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Strukturupdate", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }
    /// <summary>
    /// Opens a web search built from the application name, its version and the selected variable's
    /// name.
    /// </summary>
    private void OnSearchSysvar(object sender, RoutedEventArgs e)
    {
      if (grdVars.SelectedItem != null)
      {
        SysVar oVar = (SysVar)grdVars.SelectedItem;
        braraVia.Common.Windows.OpenURL("https://www.google.de/?gws_rd=ssl#q=+" + Kernel.AcadName + "+" + Kernel.AcadVer + "+Systemvariable+" + oVar.Name + "&tbs=lr:lang_1de");
      }
    }
    /// <summary>
    /// Enter runs the search and is marked handled so the key goes no further.
    /// </summary>
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Enter || e.Key == Key.Return)
      {
        e.Handled = true;
        OnSearch(sender, e);
      }
    }
    /// <summary>
    /// Re-queries the database and then refreshes the grid items so the group filter is applied to
    /// the new rows.
    /// </summary>
    private void OnSearch(object sender, RoutedEventArgs e)
    {
      ReadVariables();
      grdVars.Items.Refresh();
    }
    private void OnFilterLastItems(object sender, RoutedEventArgs e)
    {
      // Sorts the release field names and takes the one just before the current release; with
      // sorted [R1, R2, R3] and current R3, the filter becomes "R3 and not R2 and
      // substr(VARNAME,1,1)!='*'", which leaves out names starting with '*'.
      List<string> oList = SysVar.SupportedReleases.ToList<string>();
      oList.Sort();
      string strRelease = SysVar.CurrentReleaseFieldName;
      // Without an earlier release there is nothing to compare with.
      if (oList.IndexOf(strRelease) < 1) return;
      string strLastRel = oList[oList.IndexOf(strRelease) - 1];
      edtFilter.Text = strRelease + " and not " + strLastRel + " and substr(VARNAME,1,1)!='*'";
      OnSearch(sender, e);
    }
    /// <summary>
    /// If the dialog is confirmed, a SYSKAT row is inserted and a group with the returned id and
    /// parent 0 is appended to the list; if it is cancelled, nothing changes.
    /// </summary>
    private void OnKatNew(object sender, RoutedEventArgs e)
    {
      string strName = "Neue Gruppe";
      string strDescription = string.Empty;
      if (braraVia.Forms.TextDescriptionInput.GetText("Neue Gruppe anlegen", "Name und Beschreibung der neuen Gruppe", ref strName, ref strDescription))
      {
        string strErr = string.Empty;
        braraVia.Common.DataRecord oRecord = new braraVia.Common.DataRecord(new string[] { "NAME", "DESCRIPTION" }, new object[] { strName, strDescription });
        int nId = braraVia.ADO.SQLite.Insert(braraVia.AutoCAD.SysVar.DatabaseFile, "SYSKAT", oRecord, ref strErr);
        this.Groups.Add(new SysVarGroup(nId, 0, strName, strDescription));
      }
    }
    /// <summary>
    /// Root and groups with an id of 0 or less cannot be renamed; the in-memory group is updated
    /// before the database row.
    /// </summary>
    private void OnKatUpd(object sender, RoutedEventArgs e)
    {
      SysVarGroup oKat = SelectedGroup;
      if (oKat != null && oKat.Id > 0)
      {
        string strName        = oKat.Name;
        string strDescription = oKat.Description;
        if (braraVia.Forms.TextDescriptionInput.GetText("Gruppe umbenennen", "Name und Beschreibung der Gruppe", ref strName, ref strDescription))
        {
          oKat.Name        = strName;
          oKat.Description = strDescription;

          string strErr = string.Empty;
          braraVia.Common.DataRecord oRecord = new braraVia.Common.DataRecord(new string[] { "NAME", "DESCRIPTION" }, new object[] { strName, strDescription });
          braraVia.ADO.SQLite.Update(braraVia.AutoCAD.SysVar.DatabaseFile, "SYSKAT", "ID", oKat.Id, oRecord, ref strErr);
        }
      }
    }
    /// <summary>
    /// The group's variables are first set to PARENT_ID 0, then the group row is deleted; the
    /// selection moves to Root before the group is removed from the list.
    /// </summary>
    private void OnKatDel(object sender, RoutedEventArgs e)
    {
      SysVarGroup oKat = SelectedGroup;
      if (oKat != null && oKat.Id > 0)
      {
        if (braraVia.Common.MsgBox.Ask("Wollen Sie wirklich die Gruppe \"" + oKat.Name + "\" löschen, " + braraVia.SelraTix.ScProduct.ScUserName + "?\r\nDie zugeordneten Systemvariablen sind anschließend keiner Gruppe mehr zugeordnet.", "Gruppe löschen"))
        {
          string strErr = string.Empty;
          braraVia.ADO.SQLite.Update(braraVia.AutoCAD.SysVar.DatabaseFile, "SYSVAR", "PARENT_ID", oKat.Id, "PARENT_ID", 0, out strErr);
          braraVia.ADO.SQLite.Delete(braraVia.AutoCAD.SysVar.DatabaseFile, "SYSKAT", "ID", oKat.Id, ref strErr);
          SelectedGroup = SysVarGroup.Root;
          this.Groups.Remove(oKat);
        }
      }
    }
    /// <summary>
    /// Without an end tag, the start tag is inserted at the caret and the caret is placed after it;
    /// with an end tag, the selection is wrapped and reselected together with the tags. For "abc"
    /// with "b" selected and &lt;p&gt;, &lt;/p&gt;, the text becomes "a&lt;p&gt;b&lt;/p&gt;c" with
    /// 8 characters selected from position 1. An empty editor is left unchanged.
    /// </summary>
    private void InsertTag(string strStartTag, string strEndTag = null)
    {
      if (!string.IsNullOrEmpty(edtHtml.Text) && edtHtml.SelectionStart >= 0)
      {
        int nSelectStart = edtHtml.SelectionStart;
        string strHtml = edtHtml.Text;

        if (string.IsNullOrEmpty(strEndTag))
        {
          edtHtml.Text = strHtml.Substring(0, nSelectStart) + strStartTag + strHtml.Substring(nSelectStart);
          edtHtml.Select(nSelectStart + strStartTag.Length, 0);
        }
        else
        {
          int nSelSize = edtHtml.SelectionLength;
          edtHtml.Text = strHtml.Substring(0, nSelectStart) + strStartTag + edtHtml.SelectedText + strEndTag + strHtml.Substring(nSelectStart + nSelSize);
          edtHtml.Select(nSelectStart, nSelSize + strStartTag.Length + strEndTag.Length);
        }
        SaveVariable(null, null);
      }
    }
    private void OnHtmlPG(object sender, RoutedEventArgs e)
    {
      InsertTag("<p>", "</p>");
    }
    private void OnHtmlBR(object sender, RoutedEventArgs e)
    {
      InsertTag("<br>", null);
    }
    private void OnHtmlCM(object sender, RoutedEventArgs e)
    {
      InsertTag("<span class=\"command\">", "</span>");
    }
    private void OnHtmlHI(object sender, RoutedEventArgs e)
    {
      InsertTag("<span class=\"hint\">", "</span>");
    }
    private void OnHtmlUL(object sender, RoutedEventArgs e)
    {
      InsertTag("<ul>", "</ul>");
    }
    private void OnHtmlLI(object sender, RoutedEventArgs e)
    {
      InsertTag("<li>", "</li>");
    }
    private void OnHtmlTB(object sender, RoutedEventArgs e)
    {
      InsertTag("<table cellpadding=\"0\" cellspacing=\"0\" class=\"Ruled\">", "</table>");
    }
    private void OnHtmlTR(object sender, RoutedEventArgs e)
    {
      InsertTag("<tr>", "</tr>");
    }
    private void OnHtmlTH(object sender, RoutedEventArgs e)
    {
      InsertTag("<td class=\"head\">", "</td>");
    }
    private void OnHtmlTD(object sender, RoutedEventArgs e)
    {
      InsertTag("<td>", "</td>");
    }
    /// <summary>
    /// The selection is split on tabs and line breaks, empty pieces are dropped, and consecutive
    /// pieces are paired into two-cell rows; "a\tb\r\nc\td" gives rows a|b and c|d. An odd count
    /// shows a warning and changes nothing, while an empty selection counts as zero pieces and
    /// inserts a table with no rows.
    /// </summary>
    private void OnHtmlTA(object sender, RoutedEventArgs e)
    {
      if (!string.IsNullOrEmpty(edtHtml.Text) && edtHtml.SelectionStart >= 0)
      {
        int nSelectStart = edtHtml.SelectionStart;
        string strHtml = edtHtml.Text;

        List<string> oItems = edtHtml.SelectedText.Split(new char[] { '\t', '\r', '\n' }).ToList();
        oItems = oItems.Where(strItem => strItem.Length > 0).ToList();

        if (oItems.Count % 2 == 0)
        {
          string strCreate = "<table cellpadding=\"0\" cellspacing=\"0\" class=\"Ruled\">\r\n";
          for (int nCtr = 0; nCtr < oItems.Count; nCtr += 2)
          {
            strCreate += "<tr><td>";
            strCreate += oItems[nCtr];
            strCreate += "</td><td>";
            strCreate += oItems[nCtr + 1];
            strCreate += "</td></tr>\r\n";
          }
          strCreate += "</table>\r\n";

          int nSelSize = edtHtml.SelectionLength;
          edtHtml.Text = strHtml.Substring(0, nSelectStart) + strCreate + strHtml.Substring(nSelectStart + nSelSize);
          edtHtml.Select(nSelectStart, strCreate.Length);
          SaveVariable(null, null);
        }
        else
          MessageBox.Show("Ich habe keine gerade Anzahl Zellen gefunden!", "Tabelle extrahieren", MessageBoxButton.OK, MessageBoxImage.Warning);
      }
    }
    private void OnHtmlUndo(object sender, RoutedEventArgs e)
    {
      if (edtHtml.CanUndo)
        edtHtml.Undo();
    }
    private void OnHtmlRedo(object sender, RoutedEventArgs e)
    {
      if (edtHtml.CanRedo)
        edtHtml.Redo();
    }
    /// <summary>
    /// Writes the XML declaration and a root element carrying the creation time and the source
    /// document, then one line for each loaded variable whose export line is not empty.
    /// </summary>
    private void OnSave(object sender, RoutedEventArgs e)
    {
      Microsoft.Win32.SaveFileDialog oDlg = new Microsoft.Win32.SaveFileDialog();
      oDlg.DefaultExt = "svar";
      oDlg.Filter = "Systemvariablen (*.svar)|*.svar";
      oDlg.InitialDirectory = Docs.CurrentDocDir;
      oDlg.FileName = System.IO.Path.ChangeExtension(Docs.CurrentFile, ".svar");
      oDlg.Title = "Systemvariablen sichern";
      if (oDlg.ShowDialog() == true)
      {
        using (FileStream strExport = new FileStream(oDlg.FileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
        {
          StreamWriter oStrWrt = new StreamWriter(strExport, Encoding.Default);
          oStrWrt.WriteLine("<?xml version=\"1.0\" encoding=\"iso-8859-1\" standalone=\"yes\"?>");
          oStrWrt.WriteLine("<SystemVariables version=\"2.0\" created=\"" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\" source=\"" + Docs.FullName(Docs.CurrentDoc) + "\">");
          foreach (var oVar in Variables)
          {
            string strExp = oVar.GetExportLine();
            if (!string.IsNullOrEmpty(strExp))
              oStrWrt.WriteLine(strExp);
          }
          oStrWrt.WriteLine("</SystemVariables>");
          oStrWrt.Close();
        }
      }
    }
    /// <summary>
    /// Parses every SysVar element and chooses the parser from its type attribute; unknown types
    /// give null and are skipped, and when a name appears more than once, the first occurrence
    /// wins. Each collected value is then applied through SysVar.Set, skipping names for which
    /// SysVar.Get returns null, and successful names are gathered in oUpdated.
    /// </summary>
    private void OnLoad(object sender, RoutedEventArgs e)
    {
      Microsoft.Win32.OpenFileDialog oDlg = new Microsoft.Win32.OpenFileDialog();
      oDlg.DefaultExt = "svar";
      oDlg.Filter = "Systemvariablen (*.svar)|*.svar";
      oDlg.InitialDirectory = Docs.CurrentDocDir;
      oDlg.FileName = System.IO.Path.ChangeExtension(Docs.CurrentFile, ".svar");
      oDlg.Title = "Systemvariablen laden";
      if (oDlg.ShowDialog() == true)
      {
        Dictionary<string, object> oLoad = new Dictionary<string, object>();
        using (FileStream strExport = new FileStream(oDlg.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
          XmlReaderSettings oSettings = new XmlReaderSettings();
          oSettings.DtdProcessing = DtdProcessing.Ignore;
          using (XmlReader oReader = XmlReader.Create(strExport, oSettings))
          {
            XmlDocument oSysVars = new XmlDocument();
            oSysVars.Load(oReader);
            foreach (XmlNode oVar in oSysVars.GetElementsByTagName("SysVar"))
            {
              object objVal = null;
              switch (oVar.Attributes["type"].Value)
              {
              case "Point2d":
                Autodesk.AutoCAD.Geometry.Point2d ptD2 = Points.ToPoint2d(oVar.InnerText);
                objVal = ptD2;
                break;
              case "Point3d":
                Autodesk.AutoCAD.Geometry.Point3d ptD3 = Points.ToPoint3d(oVar.InnerText);
                objVal = ptD3;
                break;
              case "Int16":
                // Values of type Int16 are parsed into an Int32 with the invariant culture.
                Int32 nVal = Int32.Parse(oVar.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                objVal = nVal;
                break;
              case "Double":
                Double dVal = Double.Parse(oVar.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                objVal = dVal;
                break;
              case "String":
                objVal = oVar.InnerText;
                break;
              }

              string strName = oVar.Attributes["name"].Value;
              if (objVal != null && !oLoad.ContainsKey(strName))
                oLoad.Add(strName, objVal);
            }
            oReader.Close();
          }
          strExport.Close();
        }

        List<string> oUpdated = new List<string>();
        if (oLoad.Count > 0)
        {
          foreach (var oKVP in oLoad)
          {
            var oValue = SysVar.Get(oKVP.Key);
            if (oValue != null && oValue != oKVP.Value)
              if (SysVar.Set(oKVP.Key, oKVP.Value))
                oUpdated.Add(oKVP.Key);
          }
        }
      }
    }
    /// <summary>
    /// Walks up the visual tree, starting with current itself, and returns the first element of
    /// type T, or null when the root is passed without a match.
    /// </summary>
    private static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
    {
      do
      {
        if (current is T)
        {
          return (T)current;
        }
        current = VisualTreeHelper.GetParent(current);
      } while (current != null);
      return null;
    }
    /// <summary>
    /// A move beyond the system minimum drag distance on either axis counts as a drag; with a
    /// minimum of 4, a 5-pixel horizontal move returns true.
    /// </summary>
    private bool DataGrid_MouseIsDragging(Point ptPoint)
    {
      if (_LastMouseDown != null)
      {
        Vector oDelta = _LastMouseDown - ptPoint;
        return Math.Abs(oDelta.X) > SystemParameters.MinimumHorizontalDragDistance ||
               Math.Abs(oDelta.Y) > SystemParameters.MinimumVerticalDragDistance;
      }
      return false;
    }
    /// <summary>
    /// As a preview (tunneling) handler, this runs before the grid handles the click, which could
    /// shrink a multi-row selection, so the selection is saved here first.
    /// </summary>
    private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if ((e.LeftButton & MouseButtonState.Pressed) == MouseButtonState.Pressed)
      {
        _LastMouseDown = e.GetPosition(grdVars);
        _LastSelection.Clear();
        if (grdVars.SelectedItems.Count > 0)
          _LastSelection.AddRange(grdVars.SelectedItems.Cast<SysVar>());
      }
    }
    /// <summary>
    /// If the clicked element's data item was in the saved selection, every saved item is selected
    /// again, so a drag started on a selected row carries all of them.
    /// </summary>
    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
      FrameworkElement oElement = (FrameworkElement)e.OriginalSource;
      if (_LastSelection != null && _LastSelection.Cast<object>().Contains(oElement.DataContext))
      {
        foreach (SysVar oVar in _LastSelection)
          if (!grdVars.SelectedItems.Contains(oVar))
            grdVars.SelectedItems.Add(oVar);
      }
    }
    /// <summary>
    /// A drag starts only with the left button held, movement past the threshold, no cell in edit
    /// mode and the pointer over a row container; it carries the grid's whole SelectedItems list
    /// under _DataKey.
    /// </summary>
    private void OnMouseMove(object sender, MouseEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        if (DataGrid_MouseIsDragging(e.GetPosition(grdVars)))
        {
          if (!_Editing)
          {
            FrameworkElement oElement = (FrameworkElement)e.OriginalSource;
            DependencyObject oContainer = grdVars.ItemContainerGenerator.ContainerFromItem(oElement.DataContext);

            if (oContainer != null)
            {
              DataObject oData = new DataObject(_DataKey, grdVars.SelectedItems);
              DragDrop.DoDragDrop(grdVars, oData, DragDropEffects.Move);
            }
          }
        }
      }
    }
    /// <summary>
    /// Allows Move only over a list box item and shows that item's text in edtGroup as feedback;
    /// the event is marked handled in every case.
    /// </summary>
    private void OnDrag(object sender, DragEventArgs e)
    {
      if (e.Source != null && e.Data.GetDataPresent(_DataKey))
      {
        ListBoxItem oItem = FindAnchestor<ListBoxItem>((DependencyObject)e.OriginalSource);
        e.Effects = oItem != null ? DragDropEffects.Move :
          DragDropEffects.None;

        if (oItem != null)
          edtGroup.Text = oItem.Content.ToString();
        else
          edtGroup.Text = string.Empty;
      }
      e.Handled = true;
    }

    /// <summary>
    /// One UPDATE sets PARENT_ID for all dragged variables; group 5 with variables 12 and 17 gives
    /// "update SYSVAR set PARENT_ID=5 where id in (12, 17)". The in-memory Parent values are then
    /// changed and the view refreshed, so moved rows drop out of a filtered group at once.
    /// </summary>
    private void OnDrop(object sender, DragEventArgs e)
    {
      ListBoxItem oItem = FindAnchestor<ListBoxItem>((DependencyObject)e.OriginalSource);
      if (e.Data.GetDataPresent(_DataKey) && oItem != null && oItem.Content != null && oItem.Content is SysVarGroup)
      {
        SysVarGroup oGroup = (SysVarGroup)oItem.Content;
        IList items = e.Data.GetData(_DataKey) as IList;
        int nUpdated = 0;
        if (items != null && items.Count > 0 && oItem != null)
        {
          IEnumerable<SysVar> arrIds = items.Cast<SysVar>();
          try
          {
            using (SQLiteConnection conn = SysVar.Connection)
            {
              conn.Open();
              using (IDbTransaction tra = conn.BeginTransaction(IsolationLevel.ReadCommitted))
              {
                using (IDbCommand cmd = conn.CreateCommand())
                {
                  cmd.CommandText = "update SYSVAR set PARENT_ID=" + oGroup.Id.ToString() + " where id in (" + string.Join(", ", arrIds.Select(oVar => oVar.Id)) + ")";
                  nUpdated = cmd.ExecuteNonQuery();
                  tra.Commit();
                }
              }
              conn.Close();
            }
          }
          catch (Exception ex)
          {
            MessageBox.Show(ex.Message);
          }
          if (nUpdated > 0)
          {
            edtGroup.Text = nUpdated.ToString() + " Variablen verschoben";
            foreach (SysVar oVar in arrIds)
              oVar.Parent = oGroup.Id;
            VariablesView.Refresh();
          }
        }
        // The effect is set to None once the drop has been handled here.
        e.Effects = DragDropEffects.None;
      }
      e.Handled = true;
      // Resetting the press position to the origin ends the tracking of this drag gesture.
      _LastMouseDown = new Point();
    }
  }
}
