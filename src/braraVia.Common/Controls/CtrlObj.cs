using System;
using System.Data;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using braraVia.SelraTix;
using braraVia.Common;

namespace braraVia.Controls
{
  /// <summary>
  /// Steuerelement, das einen Codeeingabe-Bereich darstellt. Als Eingabe sind nur Ziffern erlaubt
  /// </summary>
	public class ScCodeInput : System.Windows.Forms.TextBox
	{
    #region Eigenschaften    
    private string _Value = "";
		/// <summary>
    /// Ruft den aktuellen Textwert ab oder weist ihn zu
    /// </summary>
		[Category("Darstellung")]
		[Description("Ruft den aktuellen Textwert ab oder weist ihn zu")]
		public override string Text 
		{
			get { return base.Text; }
			set { AssignText(value); }
		}

    /// <summary>
    /// Behandelt die Zuweisung einer neuen Zeichenfolge, wobei überprüft wird, dass nur Ziffern erlaubt sind
    /// </summary>
    /// <param name="strVal">Zeichenfolge</param>
    private void AssignText(string strVal)
    {
      // A null value is ignored and leaves the current text as it is.
      if (strVal == null) return;
			if (strVal == "") _Value = ""; 
			else
			{
				string strTmp = "";
				// Pasted text bypasses KeyDown, so it is filtered here, for example "a1b2" becomes
				// "12". Char.IsNumber also accepts non-ASCII numeric characters such as '²' or
				// '½', and these are kept.
				foreach (char ch in strVal.ToCharArray()) if (Char.IsNumber(ch)) strTmp += ch.ToString();
				_Value = strTmp;
			}

			// Setting base.Text raises TextChanged, which runs this filter again. Filtered text is
			// unchanged by a second pass.
			base.Text = _Value;
    }
    /// <summary>
    /// Ruft den aktuellen Textwert ab oder weist ihn zu
    /// </summary>
		[Category("Daten")]
		[Description("Ruft den aktuellen Textwert ab oder weist ihn zu")]
		public string Value 
		{
			get { return _Value; }
			// Assigning base.Text raises TextChanged, whose handler runs the value through
			// AssignText and overwrites _Value with the filtered digits.
			set { _Value = value; base.Text = value; }
		}
    #endregion

    #region Ereignisse
    /// <summary>
    /// Standard-Konstruktor. Sorgt für die Behandlung des KeyDown-Ereignis
    /// </summary>
    public ScCodeInput()
		{
      this.KeyDown += new KeyEventHandler(this.OnKeyDown);
			this.Leave += new EventHandler(OnKillFocus);
			this.TextChanged+=new EventHandler(OnTextChanged);
    }
    
    /// <summary>
		/// Behandelt das Drücken einer Taste auf der Tastatur, wobei nur Ziffern erlaubt sind
		/// </summary>
		/// <param name="sender">Steuerelement, das die Botschaft verschickt hat</param>
		/// <param name="e">Ereignisparameter mit Informationen zu den gedrückten Tasten</param>
		private void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e) 
		{			
			// KeyValue 48 to 57 are the top-row digits. Key codes below 47 pass, which covers Back
			// (8), Tab (9), Enter (13), the arrows (37 to 40) and Delete (46). Numpad digits pass
			// as well. Everything else has its key press suppressed.
			if ((e.KeyValue<48 || e.KeyValue>57) && 
				  (int)e.KeyCode>=47 && e.KeyCode!=Keys.NumPad0 && e.KeyCode!=Keys.NumPad1 &&
          e.KeyCode!=Keys.NumPad2 && e.KeyCode!=Keys.NumPad3 && e.KeyCode!=Keys.NumPad4 &&
					e.KeyCode!=Keys.NumPad5 && e.KeyCode!=Keys.NumPad6 && e.KeyCode!=Keys.NumPad7 && 
					e.KeyCode!=Keys.NumPad8 && e.KeyCode!=Keys.NumPad9) 
        e.SuppressKeyPress = true;
		}
		
		/// <summary>
		/// Behandelt das verlaufen des Eingabefeldes
		/// </summary>
		/// <param name="sender">Steuerelement, das die Botschaft verschickt hat</param>
		/// <param name="e">Ereignisparameter</param>
		private void OnKillFocus(object sender, System.EventArgs e)
		{			
			AssignText(this.Text);
		}
		/// <summary>
		/// Behandelt die Änderung des Eingabetextes
		/// </summary>
		/// <param name="sender">Steuerelement, das die Botschaft verschickt hat</param>
		/// <param name="e">Ereignisparameter</param>
		private void OnTextChanged(object sender, System.EventArgs e)
		{
			AssignText(this.Text);
		}
    #endregion Ereignisse
  }

	/// <summary>
	/// Steuerelement zum Darstellen einer Baumstruktur
	/// </summary>
	public class ScCodeTree : TreeView
	{
    private ObjectProfile _Profile;

    #region Eigenschaften

    /// <summary>
    /// Ruft das ausgewählte Objektprofil ab oder weist es zu
    /// </summary>
		[Category("Daten")]
		[Description("Ruft das ausgewählte Objektprofil ab oder weist es zu")]
		public ObjectProfile Profile 
		{
			get { return _Profile; } 
			// Assignments take effect only after the constructor has set _IsInit. A null value
			// loads the active profile.
			set { if (_IsInit) LoadObjectProfile(value); }
		}

    /// <summary>
    /// Ruft die Liste der Objekte des ausgewählten Objektprofils ab
    /// </summary>
    [Category("Daten")]
    [Description("Ruft die Liste der Objekte des ausgewählten Objektprofils ab")]
    public ScDbObjs Objects
    {
      get { return _Objects; }
    }

    /// <summary>
		/// Tritt ein, wenn ein Objektprofil geladen wurde.
		/// </summary>
    public event EventHandler ObjectProfileLoaded;
    #endregion

    #region Registrierungen

    // enthält die Liste der Objekte
    ScDbObjs _Objects = new ScDbObjs();
    private bool _IsInit = false;
		
    #endregion

    #region Konstruktoren

    /// <summary>
		/// Standard-Konstruktor für das Steuerelement mit dem vorgegebenen Namen
		/// </summary>
		public ScCodeTree() : base()
		{
      // die Liste der Bilder definieren
      this.ImageList = new ImageList();
      
      // der Ordner und die geöffneten Ordner
      this.ImageList.Images.Add(ImageFile.GetNet10Bitmap("icoFolderClosed_bytes"));
      // The order of these images fixes the indices. 0 is the closed folder, 1 the opened folder,
      // and 2 onward are the object types. The expand and collapse handlers, the default nodes and
      // ScDbObj.Icon all rely on these positions.
      this.ImageList.Images.Add(ImageFile.GetNet10Bitmap("icoFolderOpened_bytes"));

      // Flächenobjekt, Linienobjekt, Punktobjekt, FPO, LPO, PPO, LTO, PTO und NS
      this.ImageList.Images.Add(ImageFile.GetNet10Bitmap("icoPolygon_bytes"));
      this.ImageList.Images.Add(ImageFile.GetNet10Bitmap("icoLine_bytes"));
      this.ImageList.Images.Add(ImageFile.GetNet10Bitmap("icoPoint_bytes"));
      this.ImageList.Images.Add(ImageFile.GetNet10Bitmap("icoFPO_bytes"));
      this.ImageList.Images.Add(ImageFile.GetNet10Bitmap("icoLPO_bytes"));
      this.ImageList.Images.Add(ImageFile.GetNet10Bitmap("icoPPO_bytes"));
      this.ImageList.Images.Add(ImageFile.GetNet10Bitmap("icoLTO_bytes"));
      this.ImageList.Images.Add(ImageFile.GetNet10Bitmap("icoPTO_bytes"));
      this.ImageList.Images.Add(ImageFile.GetNet10Bitmap("icoNS_bytes"));
			
			FullRowSelect = true;
      ShowNodeToolTips = true;
			ShowPlusMinus = true;
			ShowRootLines = true;
			// This keeps the selected node visible while focus stays in the search box, which
			// selects nodes without moving focus.
			HideSelection = false;
      
      AfterCollapse += new TreeViewEventHandler(ScCodeTree_AfterCollapse);
      AfterExpand +=new TreeViewEventHandler(ScCodeTree_AfterExpand);
			
      // die Standard-Objektkategorien definieren
			if (Nodes.Count == 0)
			{
				// man erstellt einen Standard-Knoten
				TreeNode oNode = Nodes.Add("Kategorie", "Kategorie", 0, 0);
        // These placeholder nodes show until a profile is loaded, when Nodes.Clear removes them.
        oNode.Nodes.Add("Fläche", "Fläche", 2, 2);
      }

      _IsInit = true;
    }
  #endregion

    #region Privater Code

    /// <summary>
    /// Ruft einen Knoten anhand seiner Schlüsselnummer in der Baumstruktur ab
    /// </summary>
    /// <param name="strCode">Zu findende Schlüsselnummer</param>
    /// <returns>
    /// Gefundener Knoten in der Baumstruktur
    /// </returns>
    private TreeNode Find(string strCode)
    {
      TreeNode[] oNodes = Nodes.Find(strCode, true);
      if (oNodes != null && oNodes.Length > 0) return oNodes[0];
      return null;
    }

    /// <summary>
    /// Fügt ein einzelnes SelraTix-Objekt in der Baumstruktur ein
    /// </summary>
    /// <param name="oParentColl">Elternknoten der Baumstruktur</param>
    /// <param name="oNewItem">Hinzuzufügendes SelraTix-Objekt</param>
    /// <returns>
    /// Hinzugefügter Knoten
    /// </returns>
    TreeNode AddItem(TreeNodeCollection oParentColl, ScDbObj oNewItem)
    {
      // The node key is the code, and Find, SelectObject and the search's next-match step all look
      // nodes up by that key. Tag holds the ScDbObj, which the selector's Code and Object
      // properties cast back.
      TreeNode oNewNode = oParentColl.Add(oNewItem.Code, oNewItem.Code + " - " + oNewItem.Name, oNewItem.Icon, oNewItem.Icon);
      oNewNode.Tag = oNewItem;
      return oNewNode;
    }

    /// <summary>
    /// Lädt die Baumstruktur für das als Parameter übergebene Objektprofil
    /// </summary>
    /// <param name="oProf">Zu ladendes Objektprofil</param>
    private void LoadObjectProfileIntern(ObjectProfile oProf, bool asynchron)
    {
			// Redraw is suspended only on the asynchronous path, and EndUpdate below must stay
			// paired with this call.
			if (asynchron) BeginUpdate();
      Nodes.Clear();

      if (oProf != null)
      {
        _Objects = ObjectManager.QueryTree(oProf.ID);
        
        Dictionary<string, TreeNode> dictNodes = new Dictionary<string, TreeNode>();
        foreach (ScDbObj scNewObj in _Objects)
          if (!dictNodes.ContainsKey(scNewObj.Code))
            dictNodes.Add(scNewObj.Code, AddItem(scNewObj.Count == 0 ? Nodes : dictNodes[scNewObj.Parent].Nodes , scNewObj));
        dictNodes.Clear();
      }
      else _Objects.Clear();
      if (asynchron) EndUpdate();
    }

    /// <summary>
    /// Prüft, ob ein SelraTix-Objekt mit der als Parameter übergebenen Schlüsselnummer in der Baumstruktur vorhanden ist
    /// </summary>
    /// <param name="strCode">Zu findende Schlüsselnummer</param>
    /// <returns>True, wenn die angegebene Schlüsselnummer in der Baumstruktur vorhanden ist, false im anderen Fall</returns>
    public bool Contains(string strCode)
    {
      // A null or empty code returns false without searching the tree.
      return (strCode != null && strCode != "") ? Find(strCode) != null : false;
    }

    /// <summary>
    /// Markiert ein SelraTix-Objekt anhand seiner Schlüsselnummer
    /// </summary>
    /// <param name="strCode">Schlüsselnummer</param>
    /// <returns>True, wenn das SelraTix-Objekt gefunden wurde, false im anderen Fall</returns>
    public bool SelectObject(string strCode)
    {
      if (!String.IsNullOrEmpty(strCode))
      {
        TreeNode oNode = Find(strCode);
        if (oNode != null)
        {
          // Reassigning the current node is skipped, so AfterSelect is not raised again for the
          // same selection.
          if (!oNode.Equals(SelectedNode)) SelectedNode = oNode;
          return true;
        }
      }  
      return false;
    }
      /// <summary>
    /// Lädt die Baumstruktur für das angegebene Objektprofil
    /// </summary>
    /// <param name="oProf">Zu ladendes Objektprofil</param>
    public void LoadObjectProfile(ObjectProfile oProf = null)
    {
      if (oProf == null) oProf = ObjectProfiles.ActiveProfile;
      _Profile = oProf;
      LoadObjectProfileIntern(oProf, false);
      
      if (ObjectProfileLoaded != null) ObjectProfileLoaded(this, new EventArgs()); 
    }

    /// <summary>
    /// Lädt die Baumstruktur für das angegebene Objektprofil asynchron.
    /// </summary>
    /// <param name="oProf">Zu ladendes Objektprofil</param>
    public void LoadObjectProfileAsync(ObjectProfile oProf = null)
    {
      if (oProf == null) oProf = ObjectProfiles.ActiveProfile;
      // _Profile is set before the background load starts, so Profile already returns the new
      // profile while the tree still shows the old one.
      _Profile = oProf;

			BackgroundWorker bw = new BackgroundWorker();

      // If this is false, the asynchronous operation cannot be canceled.
      bw.WorkerSupportsCancellation = false;
      // If this is false, no ProgressChanged events will be raised.
      bw.WorkerReportsProgress = false;

			// what to do in the background thread
			bw.DoWork += OnLoadObjectProfile;
			// what to do when worker completes its task (notify the user)
			bw.RunWorkerCompleted += OnLoadObjectProfileCompleted;

			bw.RunWorkerAsync(oProf);
    }

    #endregion

    #region Ereignisse

    /// <summary>
		/// Behandelt das Aufklappen eines Knotens
		/// </summary>
		/// <param name="sender">Steuerelement, das die Botschaft verschickt hat</param>
		/// <param name="e">Ereignisparameter</param>
		private void ScCodeTree_AfterExpand(object sender, TreeViewEventArgs e)
		{
			// Only folder nodes swap between index 0 and 1, and object icons from index 2 upward
			// stay as they are.
			if (e.Node.ImageIndex==0)
			{
				e.Node.ImageIndex = 1;
				e.Node.SelectedImageIndex = 1;
			}
		}
		
		/// <summary>
		/// Behandelt das Zuklappen eines Knotens
		/// </summary>
		/// <param name="sender">Steuerelement, das die Botschaft verschickt hat</param>
		/// <param name="e">Ereignisparameter</param>
		private void ScCodeTree_AfterCollapse(object sender, TreeViewEventArgs e)
		{
			if (e.Node.ImageIndex==1)
			{
				e.Node.ImageIndex = 0;
				e.Node.SelectedImageIndex = 0;
			}
		}

    /// <summary>
    /// Method for DoWork eventhandler. This method will be called when LoadObjectProfileAsync() sends RunWorkerAsync().
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnLoadObjectProfile(object sender, DoWorkEventArgs e)
    {
      // ActiveX steht noch nicht auf Mehrfachstart bereit
      if (!this.IsDisposed)
      {
        // Tree nodes belong to the UI thread, so the worker thread only posts the load back
        // through BeginInvoke. The nodes are then built on the UI thread, and the loop that walks
        // the list does not run in the background.
        this.BeginInvoke( (Action)(() => 
        {
          LoadObjectProfileIntern((ObjectProfile)e.Argument, true);
        }));
      }
    }

    /// <summary>
    /// Method for RunWorkerCompleted eventhandler. This method will be called when the background work has completed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnLoadObjectProfileCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // BackgroundWorker raises RunWorkerCompleted on the thread that called RunWorkerAsync, so
      // subscribers run on the UI thread when the load was started there.
      if (ObjectProfileLoaded != null) ObjectProfileLoaded(this, new EventArgs());
    }

    #endregion
  }

	/// <summary>
	/// Steuerelement zur Auswahl der Objekte
	/// </summary>
	public class ScObjSelector : System.Windows.Forms.UserControl
	{
    private System.Windows.Forms.Label txtProfile;
    private ObjectProfilesCombobox cbbProfile;
    private ScCodeTree tree;
    private System.Windows.Forms.Label txtProgress;
    private System.Windows.Forms.Label txtFind;
    private System.Windows.Forms.TextBox edtFind;
    private System.Windows.Forms.Button pbFind;

    #region Eigenschaften

    /// <summary>
		/// Prüft, ob der Focus im Suchfenter liegt
		/// </summary>
		[Browsable(false),EditorBrowsable(EditorBrowsableState.Never)] 
		public bool FocusOnSearch { get { return edtFind.Focused; } }

    /// <summary>
    /// Ruft die Überschrift ab oder weist sie zu
    /// </summary>
    [Category("Darstellung"), Description("Ruft die Überschrift ab oder weist sie zu")]
    public string Caption
    {
      get { return txtProfile.Text; }
      set { txtProfile.Text = value; } 
    }

    /// <summary>
    /// Ruft die Baumstruktur ab
    /// </summary>
    [Category("Daten")]
		[Description("Ruft die Baumstruktur ab")]
		public ScCodeTree ScCodeTree { get { return tree; } }

    /// <summary>
    /// Ruft das Steuerelement mit der Liste der Objektprofile ab
    /// </summary>
    [Category("Daten")]
    [Description("Ruft das Steuerelement mit der Liste der Objektprofile ab")]
    public ObjectProfilesCombobox ObjProfileList { get { return cbbProfile; } }

    /// <summary>
    /// Ruft die Liste der Objektprofile ab oder weist sie zu
    /// </summary>
    [Category("Daten")]
    [Description("Ruft die Liste der Objektprofile ab oder weist sie zu")]
    public ObjectProfile ObjectProfile
    {
      get { return cbbProfile.SelectedProfile; }
      // null is ignored, and the current selection stays.
      set { if (value!= null) cbbProfile.SelectProfile(value); }
    }

    /// <summary>
		/// Ruft das Steuerelement mit der Bezeichnung des Verlaufsbalkens ab
		/// </summary>
    [Category("Darstellung")]
		[Description("Ruft das Steuerelement mit der Bezeichnung des Verlaufsbalkens ab")]
		public Label ProgressLabel { get { return txtProgress; } }

    /// <summary>
    /// Ruft die markierte Schlüsselnummer ab oder weist sie zu
    /// </summary>
    [Category("Daten")]
    [Description("Ruft die markierte Schlüsselnummer ab oder weist sie zu")]
    public string Code
    {
      // The selected node's Tag is expected to hold the ScDbObj set by AddItem.
      get { return tree.SelectedNode != null ? ((ScDbObj)tree.SelectedNode.Tag).Code : null; }
      set { tree.SelectObject(value); }
    }

    /// <summary>
    /// Ruft das markierte SelraTix-Objekt ab oder weist es zu
    /// </summary>
    [Category("Daten")]
    [Description("Ruft das markierte SelraTix-Objekt ab oder weist es zu")]
    public ScDbObj Object
    {
      // With no selection this returns a new empty ScDbObj rather than null.
      get { return tree.SelectedNode != null ? (ScDbObj)tree.SelectedNode.Tag : new ScDbObj(); }
      // value must not be null, because its Code is read directly.
      set { tree.SelectObject(value.Code); }
    }
    #endregion

    #region Ereignisse

    /// <summary>
    /// Tritt ein, wenn ein anderes Objektprofil ausgewählt wird
    /// </summary>
    [Category("Daten")]
		[Description("Tritt ein, wenn ein anderes Objektprofil ausgewählt wird")]
		public event ScObjSelectorEventHandler SelectedProfileChanged;

    /// <summary>
    /// Tritt ein, wenn ein anderes SelraTix-Objekt ausgewählt wird
    /// </summary>
    [Category("Daten")]
    [Description("Tritt ein, wenn ein anderes SelraTix-Objekt ausgewählt wird")]
		public event ScObjSelectorEventHandler SelectedObjectChanged;

    /// <summary>
		/// Tritt ein, wenn ein SelraTix-Objekt doppelt geklickt wird
		/// </summary>
    [Category("Daten")]
    [Description("Tritt ein, wenn ein SelraTix-Objekt doppelt geklickt wird")]
    public event ScObjSelectorEventHandler ObjectDblClicked;
    #endregion

    #region Registrierungen
    private bool _IsInit = false;
    string _Code = null;   
    private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// This text is stored in upper case, so a repeat search with different casing counts as
		/// the same search.
		/// </summary>
		string _LastSearch = null;					// letzter Suchtext
		List<ScDbObj> _LastSearchResult = new List<ScDbObj>();	// letztes Suchergebnis

    #endregion

    #region Konstruktoren

		/// <summary>
		/// Standard-Konstruktor des Steuerelements
		/// </summary>
		public ScObjSelector()
    {
      // required for Windows.Forms Class Composition Designer support
			this.InitializeComponent();
			// This is set after InitializeComponent, so events raised while the designer code
			// builds the controls are not passed on.
			this._IsInit =true;
			// Der Verlaufsbalken wird zunächst nicht angezeigt
			this.txtProgress.Visible=false;	
		}
    #endregion

    /// <summary>
    /// Initialisiert das Steuerelement mit einem SelraTix-Objekt
    /// </summary>
    /// <param name="strProf">Objektprofil</param>
    /// <param name="strCode">Code</param>
    public void Initialize(string strProf, string strCode)
    {
      ObjectProfile oProf = null;
      if (strProf != null) oProf = ObjectProfiles.Installed[strProf];
      // If no installed profile matches the name, or no name is given, the active profile is used.
      if (oProf == null) oProf = ObjectProfiles.ActiveProfile;
      Initialize(oProf, strCode);
    }

    /// <summary>
    /// Initialisiert das Steuerelement mit einem SelraTix-Objekt
    /// </summary>
    /// <param name="oProf">Objektprofil</param>
    /// <param name="strCode">Code</param>
    public void Initialize(ObjectProfile oProf, string strCode)
    {
      // The list is filled before selecting, so the requested profile can be found in it.
      cbbProfile.FillList();      
      if (oProf == null) oProf = ObjectProfiles.ActiveProfile;
      // _Code is stored before the profile is selected, because the selection can start a load
      // whose completion handler reads _Code.
      _Code = strCode;
      // nun wird das alte Objektprofil als aktuell gesetzt (Es können auch keine Flächenobjekte vorhanden sein)
			cbbProfile.SelectProfile(oProf);
			// Zuweisung der Bilder für die Suche 
      pbFind.Image = ImageFile.GetNet10Bitmap("icoSearch_bytes");
    }

    #region Ereignisse
    private void cbbProfile_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      // A load starts only if SelectedProfileChanged has a subscriber. Old search hits belong to
      // the previous profile and are dropped.
      if (this._IsInit && SelectedProfileChanged != null)
      {
				// txtProgress covers the tree area and was added to Controls first, so it sits on
				// top of the tree and hides it while loading.
				txtProgress.Visible =true;
				this.tree.LoadObjectProfileAsync(this.cbbProfile.SelectedProfile);
				this._LastSearchResult.Clear();
			}
    }

    private void tree_ObjectProfileLoaded(object sender, EventArgs e)
    {
      if (SelectedProfileChanged != null) SelectedProfileChanged(cbbProfile, new ScObjSelectorEventArgs(cbbProfile.SelectedProfile, this.Object));
      if (!String.IsNullOrEmpty(_Code))
      {
        if (tree.SelectObject(_Code))
          if (SelectedObjectChanged != null)
            SelectedObjectChanged(this, new ScObjSelectorEventArgs(cbbProfile.SelectedProfile, (ScDbObj)tree.SelectedNode.Tag));

        // The initial code is applied only once, after the first load, and later profile switches
        // do not reselect it.
        _Code = null;
      }
      // nun ist der Ladevorgang abgeschlossen
			this.txtProgress.Visible =false;
			// ein etwa vorhandenes Suchergebnis wird gelöscht
			this._LastSearchResult.Clear();
    }

    private void tree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
    {
      if (_IsInit && SelectedObjectChanged != null)
        SelectedObjectChanged(tree, new ScObjSelectorEventArgs(cbbProfile.SelectedProfile, this.Object));
    }

    private void tree_DoubleClick(object sender, EventArgs e)
    {
      if (_IsInit && ObjectDblClicked != null)
        ObjectDblClicked(tree, new ScObjSelectorEventArgs(cbbProfile.SelectedProfile, this.Object));
    }

		#region Suchen

		private void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Return starts a search only when there is search text.
			if (e.KeyCode == System.Windows.Forms.Keys.Return && !String.IsNullOrEmpty(edtFind.Text)) 
				this.OnFindClicked(this, e);
			e.Handled = e.KeyCode == System.Windows.Forms.Keys.Return;
		}

		/// <summary>
		/// Behandelt die Anfrage nach einem bestimmten Suchtext
		/// </summary>
		/// <param name="sender">Auslöser des Ereignisses</param>
		/// <param name="e">Ereignisparameter</param>
		private void OnFindClicked(object sender, System.EventArgs e)
		{
			if (!String.IsNullOrEmpty(edtFind.Text))
			{
				ScDbObj oObjToSelect = null;
				// A new search starts when the text differs, ignoring case, or when the last
				// result was empty. Otherwise each click steps to the next hit. For example, with
				// hits 1100, 1200 and 1300 and 1200 selected, the next click selects 1300, and the
				// one after that wraps to 1100.
				if (this._LastSearch != edtFind.Text.ToUpper() || this._LastSearchResult.Count==0)
				{
					// das ergibt eine neue Suche
					this._LastSearch = edtFind.Text.ToUpper();
					// nun wird in der gesamten Liste nach dem Suchtext gesucht
					this._LastSearchResult = tree.Objects.FindAll(dbo => dbo.Code.Contains(this._LastSearch)||dbo.Name.ToUpper().Contains(this._LastSearch));
					if (this._LastSearchResult.Count>0)
					{
						// nun muss die Liste noch sortiert werden
						this._LastSearchResult.Sort((o1,o2)=> {return o1.Code.CompareTo(o2.Code);});
						// das erste Objekt nehmen
						oObjToSelect = this._LastSearchResult[0];
					}
				}
				else if (this._LastSearchResult.Count>0)
				{
					// ist bereits ein Suchergebnis vorhanden, so muss der nächste Eintrag genommen werden, 
					// der größer ist, als der in der Baumstruktur selektierte
					TreeNode node = tree.SelectedNode;
					if (node == null)	
					{
						// ist noch kein Knoten selektiert, so wird der erste Eintrag genommen
						oObjToSelect = this._LastSearchResult[0];
					}
					else
					{
						// This uses the same current-culture string ordering as the Sort above, so
						// "next" follows the sorted list. node.Name is the code of the selected
						// node.
						oObjToSelect = this._LastSearchResult.Where(dbo=>String.Compare(dbo.Code, node.Name)>0).FirstOrDefault();
						// gibt es an dieser Stelle keinen Eintrag mehr, so wird der vorderste genommen
						if (oObjToSelect ==null) oObjToSelect = this._LastSearchResult[0];
					}
				}
				if (oObjToSelect!=null)
					tree.SelectObject(oObjToSelect.Code);
			}
		}
		#endregion



    #endregion

    /// <summary>
    /// Startet die Freigabe von Ressourcen
    /// </summary>
    /// <param name="disposing">true, wenn verwaltete Ressourcen freigegeben werden sollen, im anderen Fall false</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Vom Komponenten-Designer generierter Code

    /// <summary>
    /// Erforderliche Methode für die Designerunterstützung.
    /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
    /// </summary>
    private void InitializeComponent()
    {
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Fläche", 2, 2);
			System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Kategorie", 0, 0, new System.Windows.Forms.TreeNode[] {treeNode1});
			System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Fläche", 2, 2);
			System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Kategorie", 0, 0, new System.Windows.Forms.TreeNode[] {treeNode3});
			System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Fläche", 2, 2);
			System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Kategorie", 0, 0, new System.Windows.Forms.TreeNode[] {treeNode5});
			this.txtProfile = new System.Windows.Forms.Label();
			this.txtProgress = new System.Windows.Forms.Label();
			this.tree = new braraVia.Controls.ScCodeTree();
			this.cbbProfile = new braraVia.Controls.ObjectProfilesCombobox();
			this.txtFind = new System.Windows.Forms.Label();
			this.edtFind = new System.Windows.Forms.TextBox();
			this.pbFind = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txtProfile
			// 
			this.txtProfile.Location = new System.Drawing.Point(0, 11);
			this.txtProfile.Name = "txtProfile";
			this.txtProfile.Size = new System.Drawing.Size(111, 16);
			this.txtProfile.TabIndex = 0;
			this.txtProfile.Text = "Objektprofil wählen:";
			// 
			// txtProgress
			// 
			this.txtProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtProgress.BackColor = System.Drawing.SystemColors.Window;
			this.txtProgress.Location = new System.Drawing.Point(3, 38);
			this.txtProgress.Name = "txtProgress";
			this.txtProgress.Size = new System.Drawing.Size(258, 225);
			this.txtProgress.TabIndex = 3;
			this.txtProgress.Text = "Ich lade das Objektprofil...";
			this.txtProgress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// tree
			// 
			this.tree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tree.FullRowSelect = true;
			this.tree.HideSelection = false;
			this.tree.ImageIndex = 0;
			this.tree.Location = new System.Drawing.Point(0, 35);
			this.tree.Name = "tree";
			treeNode1.ImageIndex = 2;
			treeNode1.Name = "Fläche";
			treeNode1.SelectedImageIndex = 2;
			treeNode1.Text = "Fläche";
			treeNode2.ImageIndex = 0;
			treeNode2.Name = "Kategorie";
			treeNode2.SelectedImageIndex = 0;
			treeNode2.Text = "Kategorie";
			treeNode3.ImageIndex = 2;
			treeNode3.Name = "Fläche";
			treeNode3.SelectedImageIndex = 2;
			treeNode3.Text = "Fläche";
			treeNode4.ImageIndex = 0;
			treeNode4.Name = "Kategorie";
			treeNode4.SelectedImageIndex = 0;
			treeNode4.Text = "Kategorie";
			treeNode5.ImageIndex = 2;
			treeNode5.Name = "Fläche";
			treeNode5.SelectedImageIndex = 2;
			treeNode5.Text = "Fläche";
			treeNode6.ImageIndex = 0;
			treeNode6.Name = "Kategorie";
			treeNode6.SelectedImageIndex = 0;
			treeNode6.Text = "Kategorie";
			this.tree.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode2,
            treeNode4,
            treeNode6});
			this.tree.Profile = null;
			this.tree.SelectedImageIndex = 0;
			this.tree.ShowNodeToolTips = true;
			this.tree.Size = new System.Drawing.Size(264, 202);
			this.tree.TabIndex = 4;
			this.tree.ObjectProfileLoaded += new System.EventHandler(this.tree_ObjectProfileLoaded);
			this.tree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tree_AfterSelect);
			this.tree.DoubleClick += new System.EventHandler(this.tree_DoubleClick);
			// 
			// cbbProfile
			// 
			this.cbbProfile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cbbProfile.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cbbProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbbProfile.FormattingEnabled = true;
			this.cbbProfile.Items.AddRange(new object[] {
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile"});
			this.cbbProfile.Location = new System.Drawing.Point(117, 8);
			this.cbbProfile.Name = "cbbProfile";
			this.cbbProfile.Size = new System.Drawing.Size(147, 23);
			this.cbbProfile.TabIndex = 1;
			this.cbbProfile.SelectedIndexChanged += new System.EventHandler(this.cbbProfile_SelectedIndexChanged);
			// 
			// txtFind
			// 
			this.txtFind.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.txtFind.AutoSize = true;
			this.txtFind.Location = new System.Drawing.Point(0, 246);
			this.txtFind.Name = "txtFind";
			this.txtFind.Size = new System.Drawing.Size(55, 16);
			this.txtFind.TabIndex = 5;
			this.txtFind.Text = "Suchen:";
			// 
			// edtFind
			// 
			this.edtFind.AcceptsReturn = true;
			this.edtFind.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.edtFind.Location = new System.Drawing.Point(51, 243);
			this.edtFind.Name = "edtFind";
			this.edtFind.Size = new System.Drawing.Size(182, 22);
			this.edtFind.TabIndex = 6;
			this.edtFind.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			// 
			// pbFind
			// 
			this.pbFind.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.pbFind.Location = new System.Drawing.Point(239, 241);
			this.pbFind.Name = "pbFind";
			this.pbFind.Size = new System.Drawing.Size(25, 23);
			this.pbFind.TabIndex = 7;
			this.pbFind.UseVisualStyleBackColor = true;
			this.pbFind.Click += new System.EventHandler(this.OnFindClicked);
			// 
			// ScObjSelector
			// 
			this.Controls.Add(this.txtProgress);
			this.Controls.Add(this.txtProfile);
			this.Controls.Add(this.cbbProfile);
			this.Controls.Add(this.tree);
			this.Controls.Add(this.edtFind);
			this.Controls.Add(this.txtFind);
			this.Controls.Add(this.pbFind);
			this.MinimumSize = new System.Drawing.Size(264, 100);
			this.Name = "ScObjSelector";
			this.Size = new System.Drawing.Size(264, 264);
			this.ResumeLayout(false);
			this.PerformLayout();

    }
    #endregion
  }

  /// <summary>
  /// Klasse für die Übergabeparameter bei Änderung der Auswahl über das Steuerelement
  /// </summary>
  public class ScObjSelectorEventArgs : EventArgs
  {
    private ScDbObj _ScObj;
    private ObjectProfile _Profile;

    /// <summary>
    /// Ruft die aktuell markierte SelraTix-Objekt ab
    /// </summary>
    public ScDbObj SelectedObject { get { return _ScObj; } }

    /// <summary>
    /// Ruft das aktuell markierte Objektprofil ab
    /// </summary>
    public ObjectProfile SelectedProfile { get { return _Profile; } }

    /// <summary>
    /// Konstruktor der Klasse.
    /// </summary>
    /// <param name="oProfile">Markiertes Objektprofil</param>
    /// <param name="oScObj">Markiertes SelraTix-Objekt</param>
    public ScObjSelectorEventArgs(ObjectProfile oProfile, ScDbObj oScObj)
    {
      _Profile = oProfile;
      _ScObj = oScObj;
    }
  }
}
