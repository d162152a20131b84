/*
 * Lets the user pick a source and a target point file and reads both asynchronously into Points
 * objects. Once each side holds points, the PointFileReader builds transform vectors in the
 * background. The pointsreading counter keeps Accept disabled while file reads are pending, and
 * readvectorsrunning stops a second vector run from starting while one is active. OK is refused
 * until both files exist, each holds at least four points and vectors exist. After an OK close,
 * both paths are stored under the Transformation settings key so OnLoad can read them again next
 * time.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace braraVia.AutoCADMap.Transform
{
public partial class ScAffinTransDialog : braraVia.Forms.StdModal
  {
  /// <summary>
  /// Counts file reads started by this dialog; each completed read decrements it, and Accept
  /// is enabled again once it reaches zero.
  /// </summary>
  private int pointsreading = 0;
  /// <summary>
  /// True from the start of GenerateVectorsAsync until OnGeneratingVectorsCompleted; it prevents
  /// overlapping vector runs and blocks OK while a run is active.
  /// </summary>
  private bool readvectorsrunning = false;
  [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
  public Points SourcePoints { get; private set; }
  [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
  public Points TargetPoints { get; private set; }
  [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
  public PointFileReader Reader { get; private set; }

  public ScAffinTransDialog()
    {
    InitializeComponent();
    pointsreading = 0;
    SourcePoints = new Points();
    TargetPoints = new Points();
    Reader = new PointFileReader(SourcePoints, TargetPoints);
    SourcePoints.ReadingCompleted += OnReadingFinished;
    TargetPoints.ReadingCompleted += OnReadingFinished;
    Reader.ReadingProgress += OnReadingProgress;
    Reader.ReadingCompleted += OnGeneratingVectorsCompleted;
    Disposed += OnDisposed;
    }

  /// <summary>
  /// Reuses the reader's own Points objects, so a dialog opened on an existing reader sees the
  /// files and vectors already loaded.
  /// </summary>
  public ScAffinTransDialog(PointFileReader reader)
    {
    InitializeComponent();
    pointsreading = 0;
    Reader = reader;
    SourcePoints = Reader.SourcePoints;
    TargetPoints = Reader.TargetPoints;
    SourcePoints.ReadingCompleted += OnReadingFinished;
    TargetPoints.ReadingCompleted += OnReadingFinished;
    Reader.ReadingProgress += OnReadingProgress;
    Reader.ReadingCompleted += OnGeneratingVectorsCompleted;
    Disposed += OnDisposed;
    }

  private void ReadExistingFile(TextBox control,string key,Points points)
    {
    if(string.IsNullOrEmpty(control.Text))
      {
      // Only fills empty boxes: the path stored by OnFormClosed under this key is read again if
      // the file still exists, and OnReadingFinished later puts the path into the box.
      object result = braraVia.SelraTix.ScProduct.ScSubKeyValueGet("Transformation",key);
      if((result != null) && (System.IO.File.Exists(result.ToString())))
        {
        points.ReadAsync(result.ToString());
        ++pointsreading;
        }
      }
    }

  private void SelectFile(TextBox label,string type,Points points)
    {
    using(OpenFileDialog dlg = new OpenFileDialog())
      {
      dlg.AddExtension = true;
      dlg.CheckFileExists = true;
      dlg.CheckPathExists = true;
      dlg.DefaultExt = "txt";
      dlg.FileName = label.Text;
      dlg.Filter = "Textdateien (*.txt)|*.txt|Textdateien (*.asc)|*.asc|Textdateien (*.xyz)|*.xyz|Gauss-Krüger-Koordinaten (*.gkh)|*.gkh|UTM-Koordinaten (*.utm)|*.utm|Alle Dateien (*.*)|*.*";
      dlg.FilterIndex = 0;
      if (!string.IsNullOrEmpty(label.Text)) dlg.InitialDirectory = Path.GetDirectoryName(label.Text);
      dlg.Multiselect = false;
      dlg.ShowHelp = false;
      dlg.Title = "Punktdatei des " + type + "s";
      if(dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
        {
        // A new file makes vectors built from the old pair stale, so any running generation is
        // cancelled before the read starts; Accept stays off until pointsreading is back to zero.
        Reader.CancelGeneratingVectors();
        points.ReadAsync(dlg.FileName);
        ++pointsreading;
        pbAccept.Enabled = false;
        }
      }
    }

  private void OnLoad(object sender, System.EventArgs e)
    {
    // A reader that already has vectors only gets its file names shown; the stored paths are read
    // only when no vectors exist yet.
    if(Reader.Vectors.Count > 0)
      {
      edtSource.Text = Reader.SourcePoints.Filename;
      edtTarget.Text = Reader.TargetPoints.Filename;
      return;
      }
      ReadExistingFile(edtSource,"SourceCS",SourcePoints);
      ReadExistingFile(edtTarget,"DestCS",TargetPoints);
    }

  private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
    {
    if(this.DialogResult == System.Windows.Forms.DialogResult.OK)
      {
      // Closing is vetoed while vectors are still being computed, but the file checks below still
      // run, so their errors appear at the same time.
      if(readvectorsrunning)
        {
        MessageBox.Show("Ich berechne gerade noch die Verschiebungsvektoren, bitte haben Sie noch etwas Geduld...","Affine Transformation",MessageBoxButtons.OK,MessageBoxIcon.Information);
        e.Cancel = true;
        pbAccept.Enabled = false;
        }
      if(string.IsNullOrEmpty(edtSource.Text) || !System.IO.File.Exists(edtSource.Text))
        {
        error.SetError(edtSource,"Wählen Sie zunächst eine gültige Punktdatei aus!");
        e.Cancel = true;
        }
      else if(SourcePoints.Count < 4)
        {
        error.SetError(edtSource,"Die Punktdatei enthält zuwenig verschiedene Punkte!");
        e.Cancel = true;
        }
      if(string.IsNullOrEmpty(edtTarget.Text) || !System.IO.File.Exists(edtTarget.Text))
        {
        error.SetError(edtTarget,"Wählen Sie zunächst eine gültige Punktdatei aus!");
        e.Cancel = true;
        }
      else if(TargetPoints.Count < 4)
        {
        error.SetError(edtTarget,"Die Punktdatei enthält zuwenig verschiedene Punkte!");
        e.Cancel = true;
        }
      // Only checked when every file check passed, so this message appears on its own for two
      // readable files whose points yield no vectors.
      if(!e.Cancel && (Reader.Vectors.Count == 0))
        {
        error.SetError(edtSource,"Quell- und Zielpunkte ergeben keine gültige Transformation!");
        error.SetError(edtTarget,"Quell- und Zielpunkte ergeben keine gültige Transformation!");
        e.Cancel = true;
        }
      }
    }

  private void OnFormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
    {
    if(this.DialogResult == System.Windows.Forms.DialogResult.OK)
      {
      braraVia.SelraTix.ScProduct.ScSubKeyValueSet("Transformation","SourceCS",edtSource.Text);
      braraVia.SelraTix.ScProduct.ScSubKeyValueSet("Transformation","DestCS",edtTarget.Text);
      }
    }

  /// <summary>
  /// A closed dialog may be shown again, so the handlers are only let go once it is disposed; a
  /// reader that outlives it then no longer calls into its disposed controls.
  /// </summary>
  private void OnDisposed(object sender, System.EventArgs e)
    {
    SourcePoints.ReadingCompleted -= OnReadingFinished;
    TargetPoints.ReadingCompleted -= OnReadingFinished;
    Reader.ReadingProgress -= OnReadingProgress;
    Reader.ReadingCompleted -= OnGeneratingVectorsCompleted;
    }

  private void OnSelectSource(object sender, System.EventArgs e)
    {
    SelectFile(edtSource,"Quellkoordinatensystem",SourcePoints);
    }

  private void OnSelectTarget(object sender, System.EventArgs e)
    {
    SelectFile(edtTarget,"Zielkoordinatensystem",TargetPoints);
    }

  private void OnReadingFinished(object sender, UnhandledExceptionEventArgs e)
    {
    Points dlg = (Points)sender;
    // The casts force a reference comparison, so the sender is matched by identity to the source
    // or the target Points instance.
    TextBox label = (object)dlg == (object)SourcePoints ? edtSource : edtTarget;
    label.Text = dlg.Filename;
    // IsTerminating serves as the read-failed flag here; an empty string clears any earlier error
    // on the box.
    if(e.IsTerminating) error.SetError(label,"Ich konnte keine Punkte auslesen!");
    else error.SetError(label,"");
    // Vectors are generated once both sides have points, triggered by whichever read finishes
    // second; if a run is already active, no new one is started.
    if(SourcePoints.Count > 0 &&
      TargetPoints.Count > 0 &&
      !readvectorsrunning)
      {
      readvectorsrunning = true;
      progress.Value = 0;
      Reader.GenerateVectorsAsync();
      }
    --pointsreading;
    // Each ReadAsync increments pointsreading, so Accept comes back only after the last pending
    // read; with two reads, the first completion leaves 1 and the second leaves 0.
    if(pointsreading == 0) pbAccept.Enabled = true;
    }

  private void OnReadingProgress(object sender, ProgressChangedEventArgs e)
    {
    // Progress may be reported from the reader's worker thread, so the update is marshalled onto
    // the UI thread before the bar is touched.
    if(this.InvokeRequired)
      {
      progress.Invoke(new Action(() =>
        {
        progress.Value = e.ProgressPercentage;
        progress.Refresh();
        }));
      }
    else
      {
      progress.Value = e.ProgressPercentage;
      progress.Refresh();
      }
    }

  private void OnGeneratingVectorsCompleted(object sender, UnhandledExceptionEventArgs e)
    {
    readvectorsrunning = false;
    // Accept is re-enabled here only when no file read is pending; otherwise OnReadingFinished
    // enables it when the last read completes.
    if(!pbAccept.Enabled && pointsreading == 0) pbAccept.Enabled = true;
    progress.Value = 0;
    if (e.ExceptionObject != null)
      MessageBox.Show("Ich konnte keine Transformationsvektoren ermitteln: " + ((Exception)e.ExceptionObject).Message,
        "Affine Transformation",MessageBoxButtons.OK,MessageBoxIcon.Warning);
    }
  }
}
