/*
 * Lets the user view and edit the material mapping of one selected 3D face (AcDbFace), and the
 * diffuse map mapping of the material that face uses. The selected face's ObjectId is the shared
 * state. Every action first checks ObjectSelected, then works inside TransactionHelper.RunIn, most
 * of them under a document lock. ReadObject fills the two projection combo boxes and two 4x4 grids
 * from the drawing, and GetMatrix turns a grid back into a Matrix3d for the apply handlers. The
 * fit actions compute an aligning matrix from face vertices, from picked points or from a
 * selection of faces, show it in the object grid and write it. suppressUpdate keeps the projection
 * change handlers from writing while the controls are being filled.
 */
namespace braraVia.Forms
{
	using System.Linq;
	using System.Windows.Forms;
	using Autodesk.AutoCAD.ApplicationServices;
	using Autodesk.AutoCAD.EditorInput;
	using braraVia.AutoCAD;
	using braraVia.Common;
	using Autodesk.AutoCAD.DatabaseServices;
	using Autodesk.AutoCAD.Geometry;
	using Autodesk.AutoCAD.GraphicsInterface;
	using Autodesk.AutoCAD.Runtime;
	using Exception = System.Exception;
	using Math = System.Math;

	/// <summary>
	/// Darstellung: Material-Mapping-Matrix.
	/// </summary>
	public partial class ScMappingMatrix : StdModal
	{
		#region Konstruktion
		/// <summary>
		/// Without a preselected face, OnLoad prompts the user to pick one.
		/// </summary>
		public ScMappingMatrix()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Presets the face, so OnLoad skips the pick prompt when ObjectSelected is true for this
		/// id.
		/// </summary>
		public ScMappingMatrix
		(
			ObjectId nSelectedObject
		): this()
		{
			this.SelectedObject = nSelectedObject;
		}
		#endregion

		#region Felder und Eigenschaften
		/// <summary>
		/// Starts true, so SelectedValueChanged events raised while OnLoad and ReadObject fill the
		/// combo boxes do not write to the drawing. ReadObject clears it only after a face was
		/// actually read.
		/// </summary>
		private bool suppressUpdate = true;

		public ObjectId SelectedObject { get; private set; }

		/// <summary>
		/// True only for a non-null, valid id whose runtime class is AcDbFace; every action handler
		/// checks this before touching the database.
		/// </summary>
		public bool ObjectSelected
		{
			get
			{
				return
				(
					SelectedObject != ObjectId.Null
					&& SelectedObject.IsValid
					&& SelectedObject.ObjectClass.Name == "AcDbFace"
				);
			}
		}
		#endregion

		#region Methoden
		/// <summary>
		/// Opens the face for write and assigns a new mapper that keeps the current projection,
		/// tiling and auto transform and takes only the given matrix as transform. If the id does
		/// not open as a Face, nothing changes.
		/// </summary>
		private void ApplyToObject(Matrix3d oMatrix)
		{
			TransactionHelper.RunIn
			(
				SelectedObject.Database,
				delegate(Transaction oTrans)
				{
					Face face = oTrans.GetObject(SelectedObject, OpenMode.ForWrite) as Face;
					if (face != null)
					{
						Mapper mapper = face.MaterialMapper;
						mapper = new Mapper // Projection, UTiling, VTiling, AutoTransform, Transform
						(
							mapper.Projection, mapper.UTiling, mapper.VTiling,
							mapper.AutoTransform, oMatrix
						);
						face.MaterialMapper = mapper;
					}
				}
			);
		}

		/// <summary>
		/// Builds a coordinate system with origin pO, X along pO→pX, Y along pO→pY and Z as their
		/// cross product, with the vectors used unnormalized. Example: pO=(1,2,0), pX=(3,2,0),
		/// pY=(1,5,0) give vX=(2,0,0), vY=(0,3,0), vZ=(0,0,6), and the matrix maps world (1,0,0) to
		/// (3,2,0).
		/// </summary>
		private void ApplyToObject(Point3d pO, Point3d pX, Point3d pY)
		{
			Vector3d vX = pO.GetVectorTo(pX);
			Vector3d vY = pO.GetVectorTo(pY);
			Vector3d vZ = vX.CrossProduct(vY);
			Matrix3d matrix = Matrix3d.AlignCoordinateSystem
			(
				Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
				pO, vX, vY, vZ
			);
			// The grid is filled before the write, so the dialog shows the matrix that is being
			// applied.
			this.GetMatrix(this.grdObjMatrix, matrix);
			this.ApplyToObject(matrix);
		}

		/// <summary>
		/// Runs only for a selected face, takes its reference points from the face's vertices and
		/// hands them to ApplyToObject, which writes in its own RunIn call.
		/// </summary>
		private void FitToObject()
		{
			if (this.ObjectSelected)
			{
				TransactionHelper.RunIn
				(
					SelectedObject.Database,
					delegate(Transaction oTrans)
					{
						Face face = oTrans.GetObject(SelectedObject, OpenMode.ForRead) as Face;
						if (face != null)
						{
							Point3d ptOrigin = face.GetVertexAt(0);
							Point3d ptAlongX = face.GetVertexAt(1);
							// The Y point is the edge from vertex 1 to vertex 2, moved to start at
							// vertex 0. Example: vertices (0,0,0), (4,0,0), (4,3,0) give origin
							// (0,0,0), X point (4,0,0) and Y point (0,3,0).
							Point3d ptAlongY = ptOrigin.Add(face.GetVertexAt(1).GetVectorTo(face.GetVertexAt(2)));
							ApplyToObject(ptOrigin, ptAlongX, ptAlongY);
						}
					}
				);
			}
		}

		/// <summary>
		/// Parses the selected value by enum name, ignoring case. Any failure, including no
		/// selection (null SelectedValue), leaves Projection.Planar.
		/// </summary>
		private Projection GetProjection(ComboBox control)
		{
			// FLAT wird als Standard geliefert
			Projection oRes = Projection.Planar;
			try
			{
				oRes = (Projection) System.Enum.Parse(typeof(Projection), control.SelectedValue.ToString(), true);
			}
			catch {}
			return oRes;
		}

		/// <summary>
		/// Collects the 16 cells row by row, so cell [i, j] lands at position i*4+j of the array
		/// passed to Matrix3d. A cell whose conversion throws contributes 0.
		/// </summary>
		private Matrix3d GetMatrix(DataGridView oGrid)
		{
			// Zeilenweise aufbauen
			System.Collections.Generic.List<double> lstCoeffs = new System.Collections.Generic.List<double>();
			double d;
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					// Default-Wert falls Value == null oder nicht als Double interpretierbar ist: 0
					d = 0.0;
					try { d = braraVia.Common.Convert.ToDouble(oGrid.Rows[i].Cells[j].Value); }
					catch {}
					lstCoeffs.Add(d);
				}
			}
			return new Matrix3d(lstCoeffs.ToArray());
		}

		/// <summary>
		/// Überführt ein Matrix3d-Objekt in die DataGridView, die die Transformationsmatrix simuliert.
		/// </summary>
		private void GetMatrix(DataGridView oGrid, Matrix3d matrix)
		{
			// Needs the four rows added in OnLoad and the four designer columns; writes entry [i,
			// j] into row i, column j.
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					oGrid.Rows[i].Cells[j].Value = matrix[i, j];
				}
			}
		}

		/// <summary>
		/// Shows the face's material name, and its mapper's projection and transform, in the object
		/// controls. Then it looks up that material name in the material dictionary and shows the
		/// diffuse map mapper's projection and transform. If the name is not in the dictionary, the
		/// material controls keep their earlier values.
		/// </summary>
		private void ReadObject()
		{
			if (this.ObjectSelected)
			{
				TransactionHelper.RunIn
				(
					SelectedObject.Database,
					delegate(Transaction oTrans)
					{
						Face face = oTrans.GetObject(SelectedObject, OpenMode.ForRead) as Face;
						if (face != null)
						{
							// Set before the combo boxes change, so OnObjProjChanged and
							// OnMatProjChanged ignore the events this raises.
							this.suppressUpdate = true;
							this.edtMaterial.Text = face.Material;
							this.cbbObjProj.SelectedItem = face.MaterialMapper.Projection;
							this.GetMatrix(this.grdObjMatrix, face.MaterialMapper.Transform);
							DBDictionary materialsDict = oTrans.GetObject
							(
								SelectedObject.Database.MaterialDictionaryId,
								OpenMode.ForRead
							) as DBDictionary;
							if (materialsDict.Contains(face.Material))
							{
								Material material = oTrans.GetObject(materialsDict[face.Material], OpenMode.ForRead) as Material;
								if (material != null)
								{
									this.cbbMatProj.SelectedItem = material.Diffuse.Map.Mapper.Projection;
									this.GetMatrix(this.grdMatMatrix, material.Diffuse.Map.Mapper.Transform);
								}
							}
							// Reached only when a face was read, which enables the projection
							// handlers.
							this.suppressUpdate = false;
						}
					}
				);
			}
		}

		/// <summary>
		/// A cancelled prompt or a non-face pick leaves SelectedObject unchanged; the latter also
		/// shows a hint.
		/// </summary>
		private void SelectObject()
		{
			PromptEntityResult oRes;
			oRes = Docs.CurrentEd.GetEntity("\nObjekt wählen: ");
			if (oRes.Status == PromptStatus.OK)
			{
				if (oRes.ObjectId.ObjectClass.Name == "AcDbFace") this.SelectedObject = oRes.ObjectId;
				else MsgBox.ShowHint("Das gewählte Objekt ist keine 3D-Fläche!", "");
			}
		}
		#endregion

		#region Ereignismethoden
		/// <summary>
		/// The order matters: the combo boxes need their data sources and the grids their four rows
		/// before ReadObject writes into them.
		/// </summary>
		private void OnLoad(object sender, System.EventArgs e)
		{
			// ComboBoxes füllen
			this.cbbMatProj.DataSource = System.Enum.GetValues(typeof(Projection));
			this.cbbObjProj.DataSource = System.Enum.GetValues(typeof(Projection));
			// Matrizen redimensionieren
			this.grdMatMatrix.Rows.Add(4);
			this.grdObjMatrix.Rows.Add(4);
			// ViewPoint-Variable abfragen
			if (!this.ObjectSelected) this.SelectObject();
			// Objekteigenschaften einlesen
			this.ReadObject();
		}

		/// <summary>
		/// Only sets or clears an error marker when the edited text does not parse as a double in
		/// the current culture; e.Cancel is left untouched, so the edit is not blocked.
		/// </summary>
		private void OnCellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			DataGridView grid;
			DataGridViewCell cell;
			grid = (DataGridView) sender;
			cell = grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
			try
			{
				double drVal;
				if (double.TryParse(e.FormattedValue.ToString(), out drVal)) cell.ErrorText = "";
				else cell.ErrorText = "Wert muss eine Realzahl sein!";
			}
			catch
			{
				// Also reached when FormattedValue is null, since ToString then throws.
				cell.ErrorText = "Wert muss eine Realzahl sein!";
			}
		}

		/// <summary>
		/// Verhinderung, dass der Dialog bei Esc schließt, da die Zellen editiert werden.
		/// </summary>
		private void KeyPressed(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Escape) e.Handled = true;
		}

		private void OnClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
		}

		/// <summary>
		/// Wired to the cancel button, relabelled as close in InitializeComponent.
		/// </summary>
		private void OnClose(object sender, System.EventArgs e)
		{
			// Dialog abbrechen
			this.Close();
		}

		/// <summary>
		/// Hides the dialog so the user can pick in the drawing. ReadObject runs even after a
		/// cancelled pick and then refreshes from the previous face.
		/// </summary>
		private void OnSelectObject(object sender, System.EventArgs e)
		{
			this.Hide();
			this.SelectObject();
			this.ReadObject();
			this.Show();
		}

		/// <summary>
		/// Keeps the document lock for the whole fit; finally disposes it whenever Docs.Lock
		/// returned one.
		/// </summary>
		private void OnFit(object sender, System.EventArgs e)
		{
			if (this.ObjectSelected)
			{
				DocumentLock docLock = Docs.Lock(SelectedObject.Database);
				try
				{
					this.FitToObject();
				}
				finally
				{
					if (docLock != null) docLock.Dispose();
				}
			}
		}

		/// <summary>
		/// Gives the selected face and every other picked 3D face one shared planar mapper. Corners
		/// are grouped by XY, and the two XY positions farthest apart define the horizontal X axis
		/// at the lowest Z of all corners. The Y axis rises vertically from the origin to the
		/// highest Z. Nothing is written when the selection is cancelled or empty.
		/// </summary>
		private void OnFitSelection(object sender, System.EventArgs e)
		{
			if (this.ObjectSelected)
			{
				this.Hide();
				DocumentLock docLock = Docs.Lock(SelectedObject.Database);
				try
				{
					// Sicherung der Systemvariablen
					object PICKSTYLE = SysVar.Get("PICKSTYLE");
					// Unnötige Selektionsvorgänge vermeiden
					SysVar.Set("PICKSTYLE", 0);

					// Auswahlhandling
					PromptSelectionOptions selOptions = new PromptSelectionOptions();
					selOptions.MessageForAdding = "\r\n3D-Flächen zur Auswahl hinzufügen: ";
					selOptions.MessageForRemoval = "\r\n3D-Flächen aus der Auswahl entfernen: ";
					selOptions.RejectObjectsOnLockedLayers = true;
					// Restricts the selection to entities whose DXF start code is 3DFACE.
					SelectionFilter filter = new SelectionFilter
					(
						new TypedValue[]
						{
							DxfCodeExtension.ToTypedValue(DxfCode.Start, "3DFACE")
						}
					);
					PromptSelectionResult oRes = Docs.Get(SelectedObject.Database).Editor
						.GetSelection(selOptions, filter);
					if (oRes.Status == PromptStatus.OK && oRes.Value.Count > 0) TransactionHelper.RunIn
					(
						SelectedObject.Database,
						delegate(Transaction oTrans)
						{
							Face face = oTrans.GetObject(SelectedObject, OpenMode.ForRead) as Face;

							// Flächenelemente auswählen
							System.Collections.Generic.List<Face> lstFaces =
								new System.Collections.Generic.List<Face>();
							// The reference face is always in the list. Picked ids equal to it are
							// skipped below, so it appears only once.
							lstFaces.Add(face);
							foreach (ObjectId id in oRes.Value.GetObjectIds())
							{
								// Spiegelflächenbearbeitung umgehen
								if (!id.Equals(this.SelectedObject))
								{
									// Picked faces are opened for write, while the reference face
									// was opened for read and is upgraded before writing.
									Face f = oTrans.GetObject(id, OpenMode.ForWrite) as Face;
									if (f != null) lstFaces.Add(f);
								}
							}

							if (lstFaces.Count > 0)
							{
								// Eckpunkte aller 3DFACEs auslesen und nach XY gruppieren
								System.Collections.Generic.Dictionary<Point2d, System.Collections.Generic.List<Point3d>> dicCorners =
									new System.Collections.Generic.Dictionary<Point2d, System.Collections.Generic.List<Point3d>>();
								foreach (Face f in lstFaces)
								{
									for (short s = 0; s < 4; s++)
									{
										Point3d ptPoint = f.GetVertexAt(s);
										// Rounding to 4 decimals lets nearly equal corners share a
										// key: (1.00001, 2.0) and (1.00002, 2.0) both become (1.0,
										// 2.0). Z is still compared exactly.
										Point2d ptPt2d = new Point2d(Math.Round(ptPoint.X, 4), Math.Round(ptPoint.Y, 4));
										if (dicCorners.ContainsKey(ptPt2d))
										{
											// A point joins an existing key only if no stored
											// point there has exactly its Z, so each list holds
											// distinct heights.
											if (dicCorners[ptPt2d].All(ptItem => ptItem.Z != ptPoint.Z))
												dicCorners[ptPt2d].Add(ptPoint);
										}
										else dicCorners.Add(ptPt2d, new System.Collections.Generic.List<Point3d>() { ptPoint });
									}
								}

								// gruppierte Felder nach Z sortieren
								foreach (Point2d pt2d in dicCorners.Keys)
								{
									// Ascending Z, so [0] is the lowest and Last() the highest
									// point of each XY column.
									dicCorners[pt2d].Sort
									(
										delegate(Point3d p1, Point3d p2)
										{
											return p1.Z.CompareTo(p2.Z);
										}
									);
								}

								// minimal/maximal Z auslesen
								double drMinZ = dicCorners.Values.Select(lstItems => lstItems[0].Z).Min();
								// Taken over all columns, so the origin and X point lie at the
								// lowest Z of the whole selection even if their own columns start
								// higher.
								double drMaxZ = dicCorners.Values.Select(lstItems => lstItems.Last().Z).Max();

								// XY-Ausdehnung feststellen
								Point2d[] keys = dicCorners.Keys.ToArray();
								// Compares all key pairs and keeps the first pair with the largest
								// distance, because ties do not replace it. With keys enumerated
								// as (0,0), (3,0), (3,4), the result is ptMax=(0,0) and
								// pt2Max=(3,4) at distance 5. With a single key, both stay at
								// keys[0].
								Point2d ptMax = keys[0];
								Point2d pt2Max = keys[0];
								foreach (Point2d pt1 in keys)
								{
									foreach (Point2d pt2 in keys)
									{
										if (pt1.GetDistanceTo(pt2) > ptMax.GetDistanceTo(pt2Max))
										{
											ptMax = pt1;
											pt2Max = pt2;
										}
									}
								}

								// Punkte für Referenzkoordinatensystem
								Point3d ptBase;
								// Only X and Y of the column's lowest point are used; Z is
								// replaced by drMinZ.
								ptBase = dicCorners[ptMax][0];
								Point3d ptOrigin = new Point3d(ptBase.X, ptBase.Y, drMinZ);
								ptBase = dicCorners[pt2Max][0];
								Point3d ptMaxX = new Point3d(ptBase.X, ptBase.Y, drMinZ);
								// Lies straight above the origin, so vY is vertical with length
								// drMaxZ − drMinZ. For example, minimum Z 0 and maximum Z 2.5 give
								// vY=(0,0,2.5).
								Point3d ptAlongY = new Point3d(ptOrigin.X, ptOrigin.Y, drMaxZ);

								// Achsenrichtungen berechnen
								Vector3d vX = ptOrigin.GetVectorTo(ptMaxX);
								Vector3d vY = ptOrigin.GetVectorTo(ptAlongY);
								// A horizontal vX crossed with a vertical vY gives a horizontal
								// normal: vX=(3,4,0) and vY=(0,0,2) give vZ=(8,-6,0).
								Vector3d vZ = vX.CrossProduct(vY);

								// Transformationsmatrix
								Matrix3d oMatrix = Matrix3d.AlignCoordinateSystem
								(
									Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
									ptOrigin, vX, vY, vZ
								);

								Mapper mapper = face.MaterialMapper;
								// Only the computed matrix carries over. Projection becomes
								// planar, and tiling and auto transform are set to inherit.
								mapper = new Mapper // Projection, UTiling, VTiling, AutoTransform, Transform
								(
									Projection.Planar, Tiling.InheritTiling, Tiling.InheritTiling, AutoTransform.InheritAutoTransform, oMatrix
								);
								foreach (Face f in lstFaces)
								{
									// Needed for the reference face, which was opened for read.
									if (!f.IsWriteEnabled) f.UpgradeOpen();
									f.MaterialMapper = mapper;
								}
								GetMatrix(grdObjMatrix, oMatrix);
							}
						}
					);
					
					// Systemvariablen zurücksetzen
					SysVar.Set("PICKSTYLE", PICKSTYLE);
				}
				finally
				{
					if (docLock != null) docLock.Dispose();
				}
				// The dialog reappears only after the lock is released.
				this.Show();
			}
		}

		/// <summary>
		/// Asks for an origin, a point on +X and a point on +Y, and any cancelled prompt ends
		/// without a change. The dialog is shown again in every case.
		/// </summary>
		private void OnSelectCoords(object sender, System.EventArgs e)
		{
			if (this.ObjectSelected)
			{
				this.Hide();
				Document doc = Docs.Get(SelectedObject.Database);
				using (doc.LockDocument())
				{
					Editor ed = doc.Editor;
					PromptPointResult ptRes;
					ptRes = ed.GetPoint("\r\nUrsprungspunkt: ");
					if (ptRes.Status == PromptStatus.OK)
					{
						Point3d ptO = ptRes.Value;
						PromptPointOptions ppo = new PromptPointOptions("\r\nPunkt auf der positiven X-Achse: ");
						// Draws a rubber band from the origin for both remaining picks; the
						// options object is reused with a new message.
						ppo.BasePoint = ptRes.Value;
						ppo.UseBasePoint = true;
						ptRes = ed.GetPoint(ppo);
						Point3d ptX;
						if (ptRes.Status == PromptStatus.OK)
						{
							ppo.Message = "\r\nPunkt auf der positiven Y-Achse: ";
							ptX = ptRes.Value;
							ptRes = ed.GetPoint(ppo);
							if (ptRes.Status == PromptStatus.OK)
							{
								this.ApplyToObject(ptO, ptX, ptRes.Value);
							}
						}
					}
					this.Show();
				}
			}
		}

		/// <summary>
		/// Copies the reference face's material id and mapper onto every other picked 3D face. It
		/// handles the selection and PICKSTYLE the same way as OnFitSelection.
		/// </summary>
		private void OnCopy(object sender, System.EventArgs e)
		{
			if (this.ObjectSelected)
			{
				this.Hide();
				DocumentLock docLock = Docs.Lock(SelectedObject.Database);
				try
				{
					// Sicherung der Systemvariablen
					object PICKSTYLE = SysVar.Get("PICKSTYLE");
					// Unnötige Selektionsvorgänge vermeiden
					SysVar.Set("PICKSTYLE", 0);

					// Auswahlhandling
					PromptSelectionOptions selOptions = new PromptSelectionOptions();
					selOptions.MessageForAdding = "3D-Flächen zur Auswahl hinzufügen: ";
					selOptions.MessageForRemoval = "3D-Flächen aus der Auswahl entfernen: ";
					selOptions.RejectObjectsOnLockedLayers = true;
					SelectionFilter filter = new SelectionFilter
					(
						new TypedValue[]
						{
							DxfCodeExtension.ToTypedValue(DxfCode.Start, "3DFACE")
						}
					);
					PromptSelectionResult oRes = Docs.Get(SelectedObject.Database).Editor
						.GetSelection(selOptions, filter);
					if (oRes.Status == PromptStatus.OK && oRes.Value.Count > 0) TransactionHelper.RunIn
					(
						SelectedObject.Database,
						delegate(Transaction oTrans)
						{
							Face face = oTrans.GetObject(SelectedObject, OpenMode.ForRead) as Face;
							// Read once, so every target receives the same material id and mapper
							// value.
							ObjectId objectId = face.MaterialId;
							Mapper mapFace = face.MaterialMapper;
							foreach (ObjectId id in oRes.Value.GetObjectIds())
							{
								// Spiegelflächenbearbeitung umgehen
								if (!id.Equals(this.SelectedObject))
								{
									Face f = oTrans.GetObject(id, OpenMode.ForWrite) as Face;
									if (f != null)
									{
										f.MaterialId = objectId;
										f.MaterialMapper = mapFace;
									}
								}
							}
						}
					);
					
					// Systemvariablen zurücksetzen
					SysVar.Set("PICKSTYLE", PICKSTYLE);
				}
				finally
				{
					if (docLock != null) docLock.Dispose();
				}
				this.Show();
			}
		}

		/// <summary>
		/// Writes the object grid as the face mapper's transform; projection, tiling and auto
		/// transform stay as they are.
		/// </summary>
		private void OnApplyObject(object sender, System.EventArgs e)
		{
			if (this.ObjectSelected)
			{
				DocumentLock docLock = Docs.Lock(SelectedObject.Database);
				try
				{
					this.ApplyToObject(GetMatrix(this.grdObjMatrix));
				}
				finally
				{
					if (docLock != null) docLock.Dispose();
				}
			}
		}

		/// <summary>
		/// Writes the material grid as the transform of the diffuse map of the material named in
		/// edtMaterial. It keeps the mapper's projection, tiling and auto transform, and the map's
		/// source, texture and blend factor. The material is a shared dictionary entry, so the
		/// change reaches every object using it. Nothing happens if the name is not found.
		/// </summary>
		private void OnApplyMaterial(object sender, System.EventArgs e)
		{
			if (this.ObjectSelected)
			{
				DocumentLock docLock = Docs.Lock(SelectedObject.Database);
				try
				{
					TransactionHelper.RunIn
					(
						SelectedObject.Database,
						delegate(Transaction oTrans)
						{
							DBDictionary materialsDict = oTrans.GetObject
							(
								SelectedObject.Database.MaterialDictionaryId,
								OpenMode.ForRead
							) as DBDictionary;
							if (materialsDict.Contains(this.edtMaterial.Text))
							{
								Material material = oTrans.GetObject(materialsDict[this.edtMaterial.Text], OpenMode.ForWrite) as Material;
								if (material != null)
								{
									MaterialMap map = material.Diffuse.Map;
									Mapper mapper = map.Mapper;
									mapper = new Mapper
									(
										mapper.Projection, mapper.UTiling, mapper.VTiling,
										mapper.AutoTransform, GetMatrix(this.grdMatMatrix)
									);
									map = new MaterialMap(map.Source, map.Texture, map.BlendFactor, mapper);
									// The map is carried over together with the existing
									// diffuse color.
									material.Diffuse = new MaterialDiffuseComponent(material.Diffuse.Color, map);
								}
							}
						}
					);
				}
				finally
				{
					if (docLock != null) docLock.Dispose();
				}
			}
		}

		/// <summary>
		/// Writes the newly chosen projection into the material's diffuse map mapper and keeps its
		/// transform. It is skipped while suppressUpdate is set, when the material name is empty,
		/// or when no face is selected.
		/// </summary>
		private void OnMatProjChanged(object sender, System.EventArgs e)
		{
			if
			(
				!this.suppressUpdate
				&& !string.IsNullOrEmpty(this.edtMaterial.Text)
				&& this.ObjectSelected
			)
			{
				DocumentLock docLock = Docs.Lock(SelectedObject.Database);
				try
				{
					TransactionHelper.RunIn
					(
						SelectedObject.Database,
						delegate(Transaction oTrans)
						{
							DBDictionary materialsDict = oTrans.GetObject
							(
								SelectedObject.Database.MaterialDictionaryId,
								OpenMode.ForRead
							) as DBDictionary;
							if (materialsDict.Contains(this.edtMaterial.Text))
							{
								Material material = oTrans.GetObject(materialsDict[this.edtMaterial.Text], OpenMode.ForWrite) as Material;
								if (material != null)
								{
									MaterialMap map = material.Diffuse.Map;
									Mapper mapper = map.Mapper;
									mapper = new Mapper
									(
										this.GetProjection(this.cbbMatProj), mapper.UTiling, mapper.VTiling,
										mapper.AutoTransform, mapper.Transform
									);
									map = new MaterialMap(map.Source, map.Texture, map.BlendFactor, mapper);
									material.Diffuse = new MaterialDiffuseComponent(material.Diffuse.Color, map);
								}
							}
						}
					);
				}
				finally
				{
					if (docLock != null) docLock.Dispose();
				}
			}
		}

		/// <summary>
		/// Writes the chosen projection into the face's mapper and keeps its transform. It is
		/// skipped while suppressUpdate is set.
		/// </summary>
		private void OnObjProjChanged(object sender, System.EventArgs e)
		{
			if(!this.suppressUpdate && this.ObjectSelected)
			{
				DocumentLock docLock = Docs.Lock(SelectedObject.Database);
				try
				{
					TransactionHelper.RunIn
					(
						SelectedObject.Database,
						delegate(Transaction oTrans)
						{
							Face face = oTrans.GetObject(SelectedObject, OpenMode.ForWrite) as Face;
							if (face != null)
							{
								Mapper mapper = face.MaterialMapper;
								mapper = new Mapper
								(
									this.GetProjection(this.cbbObjProj), mapper.UTiling, mapper.VTiling,
									mapper.AutoTransform, mapper.Transform
								);
								face.MaterialMapper = mapper;
							}
						}
					);
				}
				finally
				{
					if (docLock != null) docLock.Dispose();
				}
			}
		}
		#endregion
	}

	partial class ScMappingMatrix
	{
		#region Vom Designer generierter Code
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		/// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer components only on an explicit Dispose, then lets the base
			// form release its own resources.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Windows Form-Designer generierter Code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.grpMaterial = new System.Windows.Forms.GroupBox();
			this.txtMaterial = new System.Windows.Forms.Label();
			this.edtMaterial = new System.Windows.Forms.TextBox();
			this.grdMatMatrix = new System.Windows.Forms.DataGridView();
			this.colMat1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colMat2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colMat3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colMat4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.pbMatApply = new System.Windows.Forms.Button();
			this.txtMatProj = new System.Windows.Forms.Label();
			this.txtMatMatrix = new System.Windows.Forms.Label();
			this.cbbMatProj = new System.Windows.Forms.ComboBox();
			this.grpObject = new System.Windows.Forms.GroupBox();
			this.pbCopy = new System.Windows.Forms.Button();
			this.grdObjMatrix = new System.Windows.Forms.DataGridView();
			this.colObj1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colObj2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colObj3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colObj4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.pbObjApply = new System.Windows.Forms.Button();
			this.pbFit = new System.Windows.Forms.Button();
			this.pbSelect = new System.Windows.Forms.Button();
			this.pbCoords = new System.Windows.Forms.Button();
			this.txtObjProj = new System.Windows.Forms.Label();
			this.txtObjMatrix = new System.Windows.Forms.Label();
			this.cbbObjProj = new System.Windows.Forms.ComboBox();
			this.pbFitSelection = new System.Windows.Forms.Button();
			this.grpMaterial.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grdMatMatrix)).BeginInit();
			this.grpObject.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grdObjMatrix)).BeginInit();
			this.SuspendLayout();
			// 
			// pbHelp
			// 
			this.pbHelp.Location = new System.Drawing.Point(340, 434);
			// 
			// pbCancel
			// 
			this.pbCancel.Location = new System.Drawing.Point(246, 434);
			this.pbCancel.Text = "Schließen";
			this.pbCancel.Click += this.OnClose;
			// 
			// pbAccept
			// 
			this.pbAccept.DialogResult = System.Windows.Forms.DialogResult.None;
			this.pbAccept.Location = new System.Drawing.Point(152, 434);
			this.pbAccept.Text = "Anwenden";
			this.pbAccept.Visible = false;
			// 
			// grpMaterial
			// 
			this.grpMaterial.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.grpMaterial.Controls.Add(this.txtMaterial);
			this.grpMaterial.Controls.Add(this.edtMaterial);
			this.grpMaterial.Controls.Add(this.grdMatMatrix);
			this.grpMaterial.Controls.Add(this.pbMatApply);
			this.grpMaterial.Controls.Add(this.txtMatProj);
			this.grpMaterial.Controls.Add(this.txtMatMatrix);
			this.grpMaterial.Controls.Add(this.cbbMatProj);
			this.grpMaterial.Location = new System.Drawing.Point(12, 241);
			this.grpMaterial.Name = "grpMaterial";
			this.grpMaterial.Size = new System.Drawing.Size(416, 187);
			this.grpMaterial.TabIndex = 3;
			this.grpMaterial.TabStop = false;
			this.grpMaterial.Text = "Material";
			// 
			// txtMaterial
			// 
			this.txtMaterial.AutoSize = true;
			this.txtMaterial.Location = new System.Drawing.Point(6, 24);
			this.txtMaterial.Name = "txtMaterial";
			this.txtMaterial.Size = new System.Drawing.Size(52, 13);
			this.txtMaterial.TabIndex = 4;
			this.txtMaterial.Text = "Material:";
			// 
			// edtMaterial
			// 
			this.edtMaterial.Location = new System.Drawing.Point(105, 21);
			this.edtMaterial.Name = "edtMaterial";
			this.edtMaterial.Size = new System.Drawing.Size(305, 22);
			this.edtMaterial.TabIndex = 5;
			this.edtMaterial.ReadOnly = true;
			this.edtMaterial.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			// 
			// grdMatMatrix
			// 
			this.grdMatMatrix.AllowUserToAddRows = false;
			this.grdMatMatrix.AllowUserToDeleteRows = false;
			this.grdMatMatrix.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.grdMatMatrix.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.grdMatMatrix.ColumnHeadersVisible = false;
			this.grdMatMatrix.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colMat1,
            this.colMat2,
            this.colMat3,
            this.colMat4});
			this.grdMatMatrix.Location = new System.Drawing.Point(105, 76);
			this.grdMatMatrix.Name = "grdMatMatrix";
			this.grdMatMatrix.RowHeadersVisible = false;
			this.grdMatMatrix.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
			this.grdMatMatrix.Size = new System.Drawing.Size(305, 103);
			this.grdMatMatrix.TabIndex = 3;
			this.grdMatMatrix.CellValidating += this.OnCellValidating;
			// 
			// colMat1
			// 
			this.colMat1.HeaderText = "U";
			this.colMat1.Name = "colMat1";
			this.colMat1.Width = 75;
			// 
			// colMat2
			// 
			this.colMat2.HeaderText = "V";
			this.colMat2.Name = "colMat2";
			this.colMat2.Width = 75;
			// 
			// colMat3
			// 
			this.colMat3.HeaderText = "X";
			this.colMat3.Name = "colMat3";
			this.colMat3.Width = 75;
			// 
			// colMat4
			// 
			this.colMat4.HeaderText = "Y";
			this.colMat4.Name = "colMat4";
			this.colMat4.Width = 75;
			// 
			// pbMatApply
			// 
			this.pbMatApply.Location = new System.Drawing.Point(9, 155);
			this.pbMatApply.Name = "pbMatApply";
			this.pbMatApply.Size = new System.Drawing.Size(90, 24);
			this.pbMatApply.TabIndex = 10;
			this.pbMatApply.Text = "Anwenden";
			this.pbMatApply.UseVisualStyleBackColor = true;
			this.pbMatApply.Click += this.OnApplyMaterial;
			// 
			// txtMatProj
			// 
			this.txtMatProj.AutoSize = true;
			this.txtMatProj.Location = new System.Drawing.Point(6, 52);
			this.txtMatProj.Name = "txtMatProj";
			this.txtMatProj.Size = new System.Drawing.Size(63, 13);
			this.txtMatProj.TabIndex = 0;
			this.txtMatProj.Text = "Projektion:";
			// 
			// txtMatMatrix
			// 
			this.txtMatMatrix.AutoSize = true;
			this.txtMatMatrix.Location = new System.Drawing.Point(6, 76);
			this.txtMatMatrix.Name = "txtMatMatrix";
			this.txtMatMatrix.Size = new System.Drawing.Size(42, 13);
			this.txtMatMatrix.TabIndex = 2;
			this.txtMatMatrix.Text = "Matrix:";
			// 
			// cbbMatProj
			// 
			this.cbbMatProj.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.cbbMatProj.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbbMatProj.FormattingEnabled = true;
			this.cbbMatProj.Location = new System.Drawing.Point(105, 49);
			this.cbbMatProj.Name = "cbbMatProj";
			this.cbbMatProj.Size = new System.Drawing.Size(305, 21);
			this.cbbMatProj.TabIndex = 1;
			this.cbbMatProj.SelectedValueChanged += this.OnMatProjChanged;
			// 
			// grpObject
			// 
			this.grpObject.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.grpObject.Controls.Add(this.pbFitSelection);
			this.grpObject.Controls.Add(this.pbCopy);
			this.grpObject.Controls.Add(this.grdObjMatrix);
			this.grpObject.Controls.Add(this.pbObjApply);
			this.grpObject.Controls.Add(this.pbFit);
			this.grpObject.Controls.Add(this.pbSelect);
			this.grpObject.Controls.Add(this.pbCoords);
			this.grpObject.Controls.Add(this.txtObjProj);
			this.grpObject.Controls.Add(this.txtObjMatrix);
			this.grpObject.Controls.Add(this.cbbObjProj);
			this.grpObject.Location = new System.Drawing.Point(12, 12);
			this.grpObject.Name = "grpObject";
			this.grpObject.Size = new System.Drawing.Size(416, 220);
			this.grpObject.TabIndex = 4;
			this.grpObject.TabStop = false;
			this.grpObject.Text = "Objekt";
			// 
			// pbCopy
			// 
			this.pbCopy.Location = new System.Drawing.Point(262, 52);
			this.pbCopy.Name = "pbCopy";
			this.pbCopy.Size = new System.Drawing.Size(148, 24);
			this.pbCopy.TabIndex = 8;
			this.pbCopy.Text = "Auf Auswahl übertragen";
			this.pbCopy.UseVisualStyleBackColor = true;
			this.pbCopy.Click += this.OnCopy;
			// 
			// grdObjMatrix
			// 
			this.grdObjMatrix.AllowUserToAddRows = false;
			this.grdObjMatrix.AllowUserToDeleteRows = false;
			this.grdObjMatrix.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.grdObjMatrix.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.grdObjMatrix.ColumnHeadersVisible = false;
			this.grdObjMatrix.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colObj1,
            this.colObj2,
            this.colObj3,
            this.colObj4});
			this.grdObjMatrix.Location = new System.Drawing.Point(105, 109);
			this.grdObjMatrix.Name = "grdObjMatrix";
			this.grdObjMatrix.RowHeadersVisible = false;
			this.grdObjMatrix.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
			this.grdObjMatrix.Size = new System.Drawing.Size(305, 103);
			this.grdObjMatrix.TabIndex = 6;
			this.grdObjMatrix.CellValidating += this.OnCellValidating;
			// 
			// colObj1
			// 
			this.colObj1.HeaderText = "U";
			this.colObj1.Name = "colObj1";
			this.colObj1.Width = 75;
			// 
			// colObj2
			// 
			this.colObj2.HeaderText = "V";
			this.colObj2.Name = "colObj2";
			this.colObj2.Width = 75;
			// 
			// colObj3
			// 
			this.colObj3.HeaderText = "X";
			this.colObj3.Name = "colObj3";
			this.colObj3.Width = 75;
			// 
			// colObj4
			// 
			this.colObj4.HeaderText = "Y";
			this.colObj4.Name = "colObj4";
			this.colObj4.Width = 75;
			// 
			// pbObjApply
			// 
			this.pbObjApply.Location = new System.Drawing.Point(9, 188);
			this.pbObjApply.Name = "pbObjApply";
			this.pbObjApply.Size = new System.Drawing.Size(90, 24);
			this.pbObjApply.TabIndex = 9;
			this.pbObjApply.Text = "Anwenden";
			this.pbObjApply.UseVisualStyleBackColor = true;
			this.pbObjApply.Click += this.OnApplyObject;
			// 
			// pbFit
			// 
			this.pbFit.Location = new System.Drawing.Point(105, 22);
			this.pbFit.Name = "pbFit";
			this.pbFit.Size = new System.Drawing.Size(148, 24);
			this.pbFit.TabIndex = 7;
			this.pbFit.Text = "Auf Objekt einpassen";
			this.pbFit.UseVisualStyleBackColor = true;
			this.pbFit.Click += this.OnFit;
			// 
			// pbSelect
			// 
			this.pbSelect.Location = new System.Drawing.Point(9, 21);
			this.pbSelect.Name = "pbSelect";
			this.pbSelect.Size = new System.Drawing.Size(90, 24);
			this.pbSelect.TabIndex = 5;
			this.pbSelect.Text = "wählen";
			this.pbSelect.UseVisualStyleBackColor = true;
			this.pbSelect.Click += this.OnSelectObject;
			// 
			// pbCoords
			// 
			this.pbCoords.Location = new System.Drawing.Point(262, 22);
			this.pbCoords.Name = "pbCoords";
			this.pbCoords.Size = new System.Drawing.Size(148, 24);
			this.pbCoords.TabIndex = 8;
			this.pbCoords.Text = "Koordinaten wählen";
			this.pbCoords.UseVisualStyleBackColor = true;
			this.pbCoords.Click += this.OnSelectCoords;
			// 
			// txtObjProj
			// 
			this.txtObjProj.AutoSize = true;
			this.txtObjProj.Location = new System.Drawing.Point(6, 85);
			this.txtObjProj.Name = "txtObjProj";
			this.txtObjProj.Size = new System.Drawing.Size(63, 13);
			this.txtObjProj.TabIndex = 0;
			this.txtObjProj.Text = "Projektion:";
			// 
			// txtObjMatrix
			// 
			this.txtObjMatrix.AutoSize = true;
			this.txtObjMatrix.Location = new System.Drawing.Point(6, 109);
			this.txtObjMatrix.Name = "txtObjMatrix";
			this.txtObjMatrix.Size = new System.Drawing.Size(42, 13);
			this.txtObjMatrix.TabIndex = 2;
			this.txtObjMatrix.Text = "Matrix:";
			// 
			// cbbObjProj
			// 
			this.cbbObjProj.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.cbbObjProj.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbbObjProj.FormattingEnabled = true;
			this.cbbObjProj.Location = new System.Drawing.Point(105, 82);
			this.cbbObjProj.Name = "cbbObjProj";
			this.cbbObjProj.Size = new System.Drawing.Size(305, 21);
			this.cbbObjProj.TabIndex = 1;
			this.cbbObjProj.SelectedValueChanged += this.OnObjProjChanged;
			// 
			// pbFitSelection
			// 
			this.pbFitSelection.Location = new System.Drawing.Point(105, 52);
			this.pbFitSelection.Name = "pbFitSelection";
			this.pbFitSelection.Size = new System.Drawing.Size(148, 24);
			this.pbFitSelection.TabIndex = 10;
			this.pbFitSelection.Text = "Auf Objekte einpassen";
			this.pbFitSelection.UseVisualStyleBackColor = true;
			this.pbFitSelection.Click += this.OnFitSelection;
			// 
			// ScMappingMatrix
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(440, 470);
			this.Controls.Add(this.grpObject);
			this.Controls.Add(this.grpMaterial);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "ScMappingMatrix";
			this.Text = "Mapping-Koordinaten";
			this.FormClosing += this.OnClosing;
			this.Load += this.OnLoad;
			this.KeyDown += this.KeyPressed;
			this.Controls.SetChildIndex(this.pbHelp, 0);
			this.Controls.SetChildIndex(this.pbCancel, 0);
			this.Controls.SetChildIndex(this.pbAccept, 0);
			this.Controls.SetChildIndex(this.grpMaterial, 0);
			this.Controls.SetChildIndex(this.grpObject, 0);
			this.grpMaterial.ResumeLayout(false);
			this.grpMaterial.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.grdMatMatrix)).EndInit();
			this.grpObject.ResumeLayout(false);
			this.grpObject.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.grdObjMatrix)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Felder
		private System.Windows.Forms.GroupBox grpMaterial;
		private System.Windows.Forms.Label txtMatProj;
		private System.Windows.Forms.Label txtMatMatrix;
		/// <summary>
		/// Bound to the Projection values in OnLoad; a change writes the material map projection
		/// through OnMatProjChanged.
		/// </summary>
		private System.Windows.Forms.ComboBox cbbMatProj;
		private System.Windows.Forms.GroupBox grpObject;
		private System.Windows.Forms.Label txtObjMatrix;
		/// <summary>
		/// Bound to the Projection values in OnLoad; a change writes the face mapper projection
		/// through OnObjProjChanged.
		/// </summary>
		private System.Windows.Forms.ComboBox cbbObjProj;
		private System.Windows.Forms.Label txtObjProj;
		private System.Windows.Forms.Button pbSelect;
		/// <summary>
		/// Holds the material's diffuse map transform as four rows of four cells, filled by
		/// ReadObject and read by OnApplyMaterial.
		/// </summary>
		private System.Windows.Forms.DataGridView grdMatMatrix;
		/// <summary>
		/// Holds the face mapper transform, filled by ReadObject and the fit actions and read by
		/// OnApplyObject.
		/// </summary>
		private System.Windows.Forms.DataGridView grdObjMatrix;
		private System.Windows.Forms.DataGridViewTextBoxColumn colMat1;
		private System.Windows.Forms.DataGridViewTextBoxColumn colMat2;
		private System.Windows.Forms.DataGridViewTextBoxColumn colMat3;
		private System.Windows.Forms.DataGridViewTextBoxColumn colMat4;
		private System.Windows.Forms.DataGridViewTextBoxColumn colObj1;
		private System.Windows.Forms.DataGridViewTextBoxColumn colObj2;
		private System.Windows.Forms.DataGridViewTextBoxColumn colObj3;
		private System.Windows.Forms.DataGridViewTextBoxColumn colObj4;
		private System.Windows.Forms.Button pbFit;
		private System.Windows.Forms.Label txtMaterial;
		/// <summary>
		/// Read-only and filled by ReadObject; its text is the key used to look up the material in
		/// the material dictionary.
		/// </summary>
		private System.Windows.Forms.TextBox edtMaterial;
		private System.Windows.Forms.Button pbCoords;
		private System.Windows.Forms.Button pbMatApply;
		private System.Windows.Forms.Button pbObjApply;
		private System.Windows.Forms.Button pbCopy;
		private System.Windows.Forms.Button pbFitSelection;
		#endregion
		#endregion
	}
}
