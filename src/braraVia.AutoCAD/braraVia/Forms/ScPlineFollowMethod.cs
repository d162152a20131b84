/*
 * Shows a small always-on-top tool window next to AutoCAD that picks how a point on a polyline is
 * chosen: either an actual point of the polyline or any position, optionally with a single object
 * snap mode. Each click writes the AutoCAD OSMODE system variable through SysVar.Set and hands
 * focus back to AutoCAD, so the drawing command keeps receiving input while the window stays open.
 * Callers create it only through ShowCursorMenu, then may call Move to drag it after the crosshair
 * when the dynamic checkbox is on. The window position and the dynamic flag are read from
 * ScProduct settings on load and written back on close.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using braraVia.AutoCAD;
using braraVia.SelraTix;
using braraVia.Common;
using braraVia.Properties;

namespace braraVia.Forms
{
    using Resources = braraVia.Properties.Resources;
    /// <summary>
    /// Klasse ScPlineFollowMethod
    /// Methode für die Erstellung von FollowUps an einer Polyline
    /// </summary>
    public class ScPlineFollowMethod : AcStdModal
    {
        #region" fields "

        /// <summary>
        /// True while the "point on polyline" mode is chosen; the GetRealPoint setter also moves
        /// the checkmark image between the two mode buttons.
        /// </summary>
        private bool            _GetRealPoint    = false;
        /// <summary>
        /// Last snap value above zero picked here or passed in by the caller; SetOsmode(-1) writes
        /// it back to OSMODE when the user returns to arbitrary mode.
        /// </summary>
        private int             _Osmode          = 0;
        /// <summary>
        /// Stays 1 at 96 DPI or less; otherwise DpiY / 96, e.g. 1.5 at 144 DPI, used to scale the
        /// collapsed and expanded heights.
        /// </summary>
        private float           _ScaleFactor     = 1;
        private IContainer      components       = null;
        private Button          pbPoints;
        private Button          pbArbitrary;
        private Button          pbOsmNone;
        private Button          pbOsmEnd;
        private Button          pbOsmMid;
        private Button          pbOsmPer;
        private Button          pbOsmAin;
        private Button          pbOsmInt;
        private Button          pbOsmNea;
        private Button          pbOsmPnt;
        private Button          pbOsmIns;
        private Button          pbOsmTan;
        private Button          pbOsmQua;
        private Button          pbOsmCen;
        private ToolTip         tpTooltip;
        private CheckBox        chbDynamic;
        /// <summary>
        /// Static, so one checkmark image is loaded once and shared by every instance.
        /// </summary>
        private static Image    _CheckMark   = ImageFile.RessourceImage(Resources.icoCheckMark);
        private const double    TransparencyValue  = 0.5;
        private const int       DialogHeightMinimum = 60;       //Height am Screen 60
        /// <summary>
        /// At 96 DPI, 60 ends just below the two mode buttons (y 30 + 24 = 54), hiding the snap
        /// buttons that start at y 58, while 138 matches the designer ClientSize and shows
        /// everything.
        /// </summary>
        private const int       DialogHeightMaximum = 138;       //Height am Screen 138
        #endregion

        #region" properties "
        /// <summary>
        /// Gibt/setzt GetRealPoint
        /// </summary>
        public bool GetRealPoint
        {
            get { return _GetRealPoint; }
            // The setter touches pbArbitrary and pbPoints, so it can only run after
            // InitializeComponent has created them.
            set 
            {
                _GetRealPoint = value;
                //Checkmark anzeigen
                pbArbitrary.Image = (value ? null : _CheckMark);
                pbPoints.Image = (value ? _CheckMark : null);
            }
        }
        
        /// <summary>
        /// Gibt/setzt Osmode
        /// </summary>
        public int Osmode
        {
            get { return _Osmode; }
            set { _Osmode = value; }
        }
        #endregion

        #region" methods "

        /// <summary>
        /// Shows the window modeless and TopMost, then returns focus to AutoCAD so the running
        /// command is not interrupted; the returned instance lets the caller call Move and read
        /// GetRealPoint and Osmode later.
        /// </summary>
        public static ScPlineFollowMethod ShowCursorMenu(bool doGetRealPoint = false, int nOldOsmode = 0)
        {
            ScPlineFollowMethod scPlineFollowMethod = new ScPlineFollowMethod();
            scPlineFollowMethod.GetRealPoint = doGetRealPoint;
            scPlineFollowMethod.Osmode = nOldOsmode; //sonst falscher OSNAP
            scPlineFollowMethod.TopMost = true;
            scPlineFollowMethod.Show();
            AcadApp.SetFocusToAutoCAD();

            return scPlineFollowMethod;
        }

        private ScPlineFollowMethod()
        {                                    
            InitializeComponent();
            // These buttons come from AcStdModal; this window has no accept, cancel or help step,
            // so every action takes effect right away.
            pbHelp.Visible      = false;
            pbCancel.Visible    = false;
            pbAccept.Visible    = false;

            pbOsmNone.Image     = ImageFile.RessourceImage(Resources.icoOsmodeNone);
            pbOsmEnd.Image      = ImageFile.RessourceImage(Resources.icoOsmodeEnd);
            pbOsmMid.Image      = ImageFile.RessourceImage(Resources.icoOsmodeMid);
            pbOsmInt.Image      = ImageFile.RessourceImage(Resources.icoOsmodeInt);
            pbOsmAin.Image      = ImageFile.RessourceImage(Resources.icoOsmodeAin);
            pbOsmPer.Image      = ImageFile.RessourceImage(Resources.icoOsmodePer);
            pbOsmCen.Image      = ImageFile.RessourceImage(Resources.icoOsmodeCen);
            pbOsmQua.Image      = ImageFile.RessourceImage(Resources.icoOsmodeQua);
            pbOsmTan.Image      = ImageFile.RessourceImage(Resources.icoOsmodeTan);
            pbOsmIns.Image      = ImageFile.RessourceImage(Resources.icoOsmodeIns);
            pbOsmPnt.Image      = ImageFile.RessourceImage(Resources.icoOsmodePnt);
            pbOsmNea.Image      = ImageFile.RessourceImage(Resources.icoOsmodeNea);

            // A temporary Graphics object is created only to read the vertical DPI and is disposed
            // at once.
            using (Graphics g = this.CreateGraphics())
            {
                if (g.DpiY > 96f) { _ScaleFactor = g.DpiY / 96f; }
            }
        }

        /// <summary>
        /// Changes only the client height; e.g. at 1.5 scale the window becomes 207 expanded or 90
        /// collapsed, and the twelve snap buttons are shown or hidden to match.
        /// </summary>
        private void Expand(bool isExpand)
        {
            ClientSize = new Size(ClientSize.Width, (isExpand ? (int)(DialogHeightMaximum * _ScaleFactor) : (int)(DialogHeightMinimum * _ScaleFactor)));
            SetVisible(isExpand);
        }

        /// <summary>
        /// Tests a screen point against the outer window bounds (Location plus Size, border
        /// included); points lying exactly on the right or bottom edge still count as inside.
        /// </summary>
        private bool IsOuterDlg(Point ptScreenPoint)
        {
            return (ptScreenPoint.X < Location.X                || 
                    ptScreenPoint.X > Location.X + Size.Width   || 
                    ptScreenPoint.Y < Location.Y                || 
                    ptScreenPoint.Y > Location.Y + Size.Height);
        }

        /// <summary>
        /// Does nothing unless the dynamic checkbox is on. With doForce false the window moves only
        /// when the cursor is outside it; e.g. cursor (500, 400) and height 90 give Location (504,
        /// 306), just above and right of the crosshair. It then turns semi-transparent and
        /// collapses.
        /// </summary>
        public void Move(bool doForce = false)
        {
            if(chbDynamic.Checked)
            {
                try
                {
                    Point ptScreenPoint = Cursor.Position;
                    if (doForce || IsOuterDlg(ptScreenPoint))
                        Location = new Point(ptScreenPoint.X + 4, ptScreenPoint.Y - Size.Height - 4);

                    Opacity = TransparencyValue;
                    Expand(false);
                }
                catch (System.Exception ex)
                {
                    var msg = ex.Message;
                }
            }
        }

        /// <summary>
        /// Values above zero are remembered in _Osmode. Zero writes 0 to OSMODE but keeps the
        /// remembered value; -1 writes the remembered value back, e.g. after picking 32 then 0,
        /// SetOsmode(-1) restores 32. Any snap choice also leaves "point on polyline" mode.
        /// </summary>
        private void SetOsmode(int nOsnap)
        {
            if (nOsnap > 0) { _Osmode = nOsnap; }
            if (_GetRealPoint) { GetRealPoint = false; }

            SysVar.Set("OSMODE", nOsnap >= 0 ? nOsnap : _Osmode);
            Move(true);
            AcadApp.SetFocusToAutoCAD();
        }

        /// <summary>
        /// Writes OSMODE 0 without touching _Osmode, so a later SetOsmode(-1) can still restore the
        /// earlier snap.
        /// </summary>
        private void SetRealPoint()
        {
            if (!_GetRealPoint) { GetRealPoint = true; }

            SysVar.Set("OSMODE", 0);
            AcadApp.SetFocusToAutoCAD();
            Move(true);
        }

        private void SetVisible(bool isVis)
        {
            pbOsmNone.Visible       = isVis;
            pbOsmEnd.Visible        = isVis;
            pbOsmMid.Visible        = isVis;
            pbOsmInt.Visible        = isVis;
            pbOsmAin.Visible        = isVis;
            pbOsmPer.Visible        = isVis;
            pbOsmCen.Visible        = isVis;
            pbOsmQua.Visible        = isVis;
            pbOsmTan.Visible        = isVis;
            pbOsmIns.Visible        = isVis;
            pbOsmPnt.Visible        = isVis;
            pbOsmNea.Visible        = isVis;
        }
        #endregion

        #region" Ereignisse "
       /// <summary>
       /// Saved coordinates are used only when stored as int and when they leave room for the
       /// window on the primary monitor; otherwise 100 is kept. The X test uses the current width,
       /// the Y test the unscaled maximum height.
       /// </summary>
       private void ScPlineFollowMethod_Load(object sender, System.EventArgs e)
        {
            bool isDialogDynamic = false;
            int nActPosX = 100, nActPosY = 100, nDummy = 0;
            object varTmp = null;

            varTmp = ScProduct.ScSubKeyValueGet("DrawLeadPolygon", "PlineFollowPosX");
            if (varTmp != null && varTmp.GetType() == typeof(int))
            {
                nDummy = Common.Convert.ToInt(varTmp);
                if(nDummy < SystemInformation.PrimaryMonitorSize.Width - this.Width)
                    nActPosX = nDummy;
            }

            varTmp = ScProduct.ScSubKeyValueGet("DrawLeadPolygon", "PlineFollowPosY");
            if (varTmp != null && varTmp.GetType() == typeof(int))
            {
                nDummy = Common.Convert.ToInt(varTmp);
                if (nDummy < SystemInformation.PrimaryMonitorSize.Height - DialogHeightMaximum)
                    nActPosY = nDummy;
            }

            Location = new Point(nActPosX, nActPosY);

            varTmp = ScProduct.ScSubKeyValueGet("DrawLeadPolygon", "PlineFollowDynamicDialog");
            if (varTmp != null && varTmp.GetType() == typeof(int))
                isDialogDynamic = Common.Convert.ToInt(varTmp) == 1;

            // Setting true raises CheckedChanged, which at once makes the window borderless,
            // collapses it and moves it to the cursor; setting false from the initial false raises
            // nothing.
            chbDynamic.Checked = isDialogDynamic;

            //ToolTips                           
            tpTooltip.SetToolTip(pbOsmNone,  "Kein Objektfang");
            tpTooltip.SetToolTip(pbOsmEnd, "Objektfang Endpunkt");
            tpTooltip.SetToolTip(pbOsmMid, "Objektfang Mittelpunkt");
            tpTooltip.SetToolTip(pbOsmInt, "Objektfang Schnittpunkt");
            tpTooltip.SetToolTip(pbOsmAin, "Objektfang Angenommener Schnittpunkt");
            tpTooltip.SetToolTip(pbOsmPer, "Objektfang Lot");
            tpTooltip.SetToolTip(pbOsmCen, "Objektfang Zentrum");
            tpTooltip.SetToolTip(pbOsmQua, "Objektfang Quadrant");
            tpTooltip.SetToolTip(pbOsmTan, "Objektfang Tangential");
            tpTooltip.SetToolTip(pbOsmIns, "Objektfang Basispunkt");
            tpTooltip.SetToolTip(pbOsmPnt,  "Objektfang Punkt");
            tpTooltip.SetToolTip(pbOsmNea,  "Objektfang Nächster");
        }

        /// <summary>
        /// Writes the same three keys that Load reads, so the next window opens where this one was
        /// closed.
        /// </summary>
        private void ScPlineFollowMethod_OnClosed(object sender, FormClosedEventArgs e)
        {
            ScProduct.ScSubKeyValueSet("DrawLeadPolygon", "PlineFollowDynamicDialog", chbDynamic.Checked ? 1 : 0);
            ScProduct.ScSubKeyValueSet("DrawLeadPolygon", "PlineFollowPosX", Location.X);
            ScProduct.ScSubKeyValueSet("DrawLeadPolygon", "PlineFollowPosY", Location.Y);
        }

        /// <summary>
        /// Gives focus to the window so that, per the existing note, MouseLeave is raised later.
        /// </summary>
        private void ScPlineFollowMethod_MouseEnter(object sender, System.EventArgs e)
        {
            if (Opacity < 1) { Opacity = 1; } //Visuelles Feedback, dass Dlg Focus hat
            Focus(); //sonst kein OnLeave
        }

        /// <summary>
        /// MouseLeave also fires when the pointer moves onto a child button, so the IsOuterDlg
        /// check keeps the window opaque and focused until the pointer truly leaves it.
        /// </summary>
        private void ScPlineFollowMethod_MouseLeave(object sender, System.EventArgs e)
        {
            if (IsOuterDlg(Cursor.Position))
            {
                if (Opacity == 1) { Opacity = TransparencyValue; }
                AcadApp.SetFocusToAutoCAD();
            }
        }

        /// <summary>
        /// Unchecking restores the border and full opacity but does not expand the window again.
        /// </summary>
        private void ScPlineFollowMethod_CheckedChanged(object sender, System.EventArgs e)
        {
            if (chbDynamic.Checked)
            {
                //dynamisches Verhalten
                FormBorderStyle = FormBorderStyle.None;
                Expand(false);
                Move(true);
            }
            else
            {
                //keine dynamische Verhalten
                FormBorderStyle = FormBorderStyle.FixedToolWindow;
                if (Opacity < 1) { Opacity = 1; }
            }
        }

        private void pbPoints_Click(object sender, System.EventArgs e)
        {
            SetRealPoint();
            Move(true);
            AcadApp.SetFocusToAutoCAD();
        }

        /// <summary>
        /// -1 restores the remembered snap rather than setting a new one, see SetOsmode.
        /// </summary>
        private void pbArbitrary_Click(object sender, System.EventArgs e)
        {
            SetOsmode(-1);
            Move(true);
            AcadApp.SetFocusToAutoCAD();
        }

        private void pbOsmNone_Click(object sender, System.EventArgs e)
        {
            SetOsmode(0);
        }

        private void pbOsmEnd_Click(object sender, System.EventArgs e)
        {
            // Each snap button passes one power of two, so OSMODE ends up with exactly one snap
            // bit set (or none for the zero button).
            SetOsmode(1);
        }

        private void pbOsmMid_Click(object sender, System.EventArgs e)
        {
            SetOsmode(2);
        }

        private void pbOsmInt_Click(object sender, System.EventArgs e)
        {
            SetOsmode(32);
        }

        private void pbOsmAin_Click(object sender, System.EventArgs e)
        {
            SetOsmode(2048);
        }
              
        private void pbOsmPer_Click(object sender, System.EventArgs e)
        {
            SetOsmode(128);
        }

        private void pbOsmCen_Click(object sender, System.EventArgs e)
        {
            SetOsmode(4);
        }

        private void pbOsmQua_Click(object sender, System.EventArgs e)
        {
            SetOsmode(16);
        }

        private void pbOsmTan_Click(object sender, System.EventArgs e)
        {
            SetOsmode(256);
        }

        private void pbOsmIns_Click(object sender, System.EventArgs e)
        {
            SetOsmode(64);
        }

        private void pbOsmPnt_Click(object sender, System.EventArgs e)
        {
            SetOsmode(8);
        }

        private void pbOsmNea_Click(object sender, System.EventArgs e)
        {
            SetOsmode(512);
        }

        /// <summary>
        /// Hovering the "point on polyline" button collapses the window, since the snap row only
        /// matters for arbitrary mode.
        /// </summary>
        private void pbPoints_MouseEnter(object sender, EventArgs e)
        {
            Expand(false);
        }

        /// <summary>
        /// Hovering the arbitrary button expands the window to reveal the snap buttons that belong
        /// to that mode.
        /// </summary>
        private void pbArbitrary_MouseEnter(object sender, System.EventArgs e)
        {
            Expand(true);
        }
        #endregion

        #region" Vom Windows-Formular-Designer generierter Code "

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds the tooltip, so disposing it releases that too.
            if (disposing && components != null) { components.Dispose(); }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pbPoints = new System.Windows.Forms.Button();
            this.pbArbitrary = new System.Windows.Forms.Button();
            this.pbOsmNone = new System.Windows.Forms.Button();
            this.pbOsmEnd = new System.Windows.Forms.Button();
            this.pbOsmMid = new System.Windows.Forms.Button();
            this.pbOsmPer = new System.Windows.Forms.Button();
            this.pbOsmAin = new System.Windows.Forms.Button();
            this.pbOsmInt = new System.Windows.Forms.Button();
            this.pbOsmNea = new System.Windows.Forms.Button();
            this.pbOsmPnt = new System.Windows.Forms.Button();
            this.pbOsmIns = new System.Windows.Forms.Button();
            this.pbOsmTan = new System.Windows.Forms.Button();
            this.pbOsmQua = new System.Windows.Forms.Button();
            this.pbOsmCen = new System.Windows.Forms.Button();
            this.tpTooltip = new System.Windows.Forms.ToolTip(this.components);
            this.chbDynamic = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // pbPoints
            // 
            this.pbPoints.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbPoints.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.pbPoints.Location = new System.Drawing.Point(4, 4);
            this.pbPoints.Name = "pbPoints";
            this.pbPoints.Size = new System.Drawing.Size(184, 24);
            this.pbPoints.TabIndex = 0;
            this.pbPoints.Text = "Punkt auf Polylinie";
            this.pbPoints.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.pbPoints.Click += new System.EventHandler(this.pbPoints_Click);
            this.pbPoints.MouseEnter += new System.EventHandler(this.pbPoints_MouseEnter);
            // 
            // pbArbitrary
            // 
            this.pbArbitrary.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbArbitrary.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.pbArbitrary.Location = new System.Drawing.Point(4, 30);
            this.pbArbitrary.Name = "pbArbitrary";
            this.pbArbitrary.Size = new System.Drawing.Size(184, 24);
            this.pbArbitrary.TabIndex = 1;
            this.pbArbitrary.Text = "Beliebige Position auf Polylinie";
            this.pbArbitrary.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.pbArbitrary.Click += new System.EventHandler(this.pbArbitrary_Click);
            this.pbArbitrary.MouseEnter += new System.EventHandler(this.pbArbitrary_MouseEnter);
            // 
            // pbOsmNone
            // 
            this.pbOsmNone.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmNone.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmNone.Location = new System.Drawing.Point(8, 58);
            this.pbOsmNone.Name = "pbOsmNone";
            this.pbOsmNone.Size = new System.Drawing.Size(24, 24);
            this.pbOsmNone.TabIndex = 2;
            this.pbOsmNone.UseVisualStyleBackColor = true;
            this.pbOsmNone.Click += new System.EventHandler(this.pbOsmNone_Click);
            // 
            // pbOsmEnd
            // 
            this.pbOsmEnd.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmEnd.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmEnd.Location = new System.Drawing.Point(38, 58);
            this.pbOsmEnd.Name = "pbOsmEnd";
            this.pbOsmEnd.Size = new System.Drawing.Size(24, 24);
            this.pbOsmEnd.TabIndex = 3;
            this.pbOsmEnd.UseVisualStyleBackColor = true;
            this.pbOsmEnd.Click += new System.EventHandler(this.pbOsmEnd_Click);
            // 
            // pbOsmMid
            // 
            this.pbOsmMid.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmMid.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmMid.Location = new System.Drawing.Point(68, 58);
            this.pbOsmMid.Name = "pbOsmMid";
            this.pbOsmMid.Size = new System.Drawing.Size(24, 24);
            this.pbOsmMid.TabIndex = 4;
            this.pbOsmMid.UseVisualStyleBackColor = true;
            this.pbOsmMid.Click += new System.EventHandler(this.pbOsmMid_Click);
            // 
            // pbOsmPer
            // 
            this.pbOsmPer.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmPer.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmPer.Location = new System.Drawing.Point(158, 58);
            this.pbOsmPer.Name = "pbOsmPer";
            this.pbOsmPer.Size = new System.Drawing.Size(24, 24);
            this.pbOsmPer.TabIndex = 7;
            this.pbOsmPer.UseVisualStyleBackColor = true;
            this.pbOsmPer.Click += new System.EventHandler(this.pbOsmPer_Click);
            // 
            // pbOsmAin
            // 
            this.pbOsmAin.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmAin.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmAin.Location = new System.Drawing.Point(128, 58);
            this.pbOsmAin.Name = "pbOsmAin";
            this.pbOsmAin.Size = new System.Drawing.Size(24, 24);
            this.pbOsmAin.TabIndex = 6;
            this.pbOsmAin.UseVisualStyleBackColor = true;
            this.pbOsmAin.Click += new System.EventHandler(this.pbOsmAin_Click);
            // 
            // pbOsmInt
            // 
            this.pbOsmInt.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmInt.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmInt.Location = new System.Drawing.Point(98, 58);
            this.pbOsmInt.Name = "pbOsmInt";
            this.pbOsmInt.Size = new System.Drawing.Size(24, 24);
            this.pbOsmInt.TabIndex = 5;
            this.pbOsmInt.UseVisualStyleBackColor = true;
            this.pbOsmInt.Click += new System.EventHandler(this.pbOsmInt_Click);
            // 
            // pbOsmNea
            // 
            this.pbOsmNea.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmNea.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmNea.Location = new System.Drawing.Point(158, 84);
            this.pbOsmNea.Name = "pbOsmNea";
            this.pbOsmNea.Size = new System.Drawing.Size(24, 24);
            this.pbOsmNea.TabIndex = 13;
            this.pbOsmNea.UseVisualStyleBackColor = true;
            this.pbOsmNea.Click += new System.EventHandler(this.pbOsmNea_Click);
            // 
            // pbOsmPnt
            // 
            this.pbOsmPnt.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmPnt.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmPnt.Location = new System.Drawing.Point(128, 84);
            this.pbOsmPnt.Name = "pbOsmPnt";
            this.pbOsmPnt.Size = new System.Drawing.Size(24, 24);
            this.pbOsmPnt.TabIndex = 12;
            this.pbOsmPnt.UseVisualStyleBackColor = true;
            this.pbOsmPnt.Click += new System.EventHandler(this.pbOsmPnt_Click);
            // 
            // pbOsmIns
            // 
            this.pbOsmIns.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmIns.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmIns.Location = new System.Drawing.Point(98, 84);
            this.pbOsmIns.Name = "pbOsmIns";
            this.pbOsmIns.Size = new System.Drawing.Size(24, 24);
            this.pbOsmIns.TabIndex = 11;
            this.pbOsmIns.UseVisualStyleBackColor = true;
            this.pbOsmIns.Click += new System.EventHandler(this.pbOsmIns_Click);
            // 
            // pbOsmTan
            // 
            this.pbOsmTan.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmTan.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmTan.Location = new System.Drawing.Point(68, 84);
            this.pbOsmTan.Name = "pbOsmTan";
            this.pbOsmTan.Size = new System.Drawing.Size(24, 24);
            this.pbOsmTan.TabIndex = 10;
            this.pbOsmTan.UseVisualStyleBackColor = true;
            this.pbOsmTan.Click += new System.EventHandler(this.pbOsmTan_Click);
            // 
            // pbOsmQua
            // 
            this.pbOsmQua.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmQua.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmQua.Location = new System.Drawing.Point(38, 84);
            this.pbOsmQua.Name = "pbOsmQua";
            this.pbOsmQua.Size = new System.Drawing.Size(24, 24);
            this.pbOsmQua.TabIndex = 9;
            this.pbOsmQua.UseVisualStyleBackColor = true;
            this.pbOsmQua.Click += new System.EventHandler(this.pbOsmQua_Click);
            // 
            // pbOsmCen
            // 
            this.pbOsmCen.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmCen.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmCen.Location = new System.Drawing.Point(8, 84);
            this.pbOsmCen.Name = "pbOsmCen";
            this.pbOsmCen.Size = new System.Drawing.Size(24, 24);
            this.pbOsmCen.TabIndex = 8;
            this.pbOsmCen.UseVisualStyleBackColor = true;
            this.pbOsmCen.Click += new System.EventHandler(this.pbOsmCen_Click);
            // 
            // chbDynamic
            // 
            this.chbDynamic.AutoSize = true;
            this.chbDynamic.Location = new System.Drawing.Point(4, 114);
            this.chbDynamic.Name = "chbDynamic";
            this.chbDynamic.Size = new System.Drawing.Size(175, 17);
            this.chbDynamic.TabIndex = 14;
            this.chbDynamic.Text = "Menü am Fadenkreuz führen";
            this.chbDynamic.UseVisualStyleBackColor = true;
            this.chbDynamic.CheckedChanged += new System.EventHandler(this.ScPlineFollowMethod_CheckedChanged);
            // 
            // ScPlineFollowMethod
            // 
            this.AcceptButton = null;
            this.CancelButton = null;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(192, 138);
            this.ControlBox = false;
            this.Controls.Add(this.chbDynamic);
            this.Controls.Add(this.pbOsmNea);
            this.Controls.Add(this.pbOsmPnt);
            this.Controls.Add(this.pbOsmIns);
            this.Controls.Add(this.pbOsmTan);
            this.Controls.Add(this.pbOsmQua);
            this.Controls.Add(this.pbOsmCen);
            this.Controls.Add(this.pbOsmPer);
            this.Controls.Add(this.pbOsmAin);
            this.Controls.Add(this.pbOsmInt);
            this.Controls.Add(this.pbOsmMid);
            this.Controls.Add(this.pbOsmEnd);
            this.Controls.Add(this.pbOsmNone);
            this.Controls.Add(this.pbArbitrary);
            this.Controls.Add(this.pbPoints);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ScPlineFollowMethod";
            this.Text = "Art der Punktwahl";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ScPlineFollowMethod_OnClosed);
            this.Load += new System.EventHandler(this.ScPlineFollowMethod_Load);
            this.MouseEnter += new System.EventHandler(this.ScPlineFollowMethod_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.ScPlineFollowMethod_MouseLeave);
            this.Controls.SetChildIndex(this.pbPoints, 0);
            this.Controls.SetChildIndex(this.pbArbitrary, 0);
            this.Controls.SetChildIndex(this.pbOsmNone, 0);
            this.Controls.SetChildIndex(this.pbOsmEnd, 0);
            this.Controls.SetChildIndex(this.pbOsmMid, 0);
            this.Controls.SetChildIndex(this.pbOsmInt, 0);
            this.Controls.SetChildIndex(this.pbOsmAin, 0);
            this.Controls.SetChildIndex(this.pbOsmPer, 0);
            this.Controls.SetChildIndex(this.pbOsmCen, 0);
            this.Controls.SetChildIndex(this.pbOsmQua, 0);
            this.Controls.SetChildIndex(this.pbOsmTan, 0);
            this.Controls.SetChildIndex(this.pbOsmIns, 0);
            this.Controls.SetChildIndex(this.pbOsmPnt, 0);
            this.Controls.SetChildIndex(this.pbOsmNea, 0);
            this.Controls.SetChildIndex(this.chbDynamic, 0);
            this.Controls.SetChildIndex(this.pbHelp, 0);
            this.Controls.SetChildIndex(this.pbCancel, 0);
            this.Controls.SetChildIndex(this.pbAccept, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

       #endregion
    }
}
