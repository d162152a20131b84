using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Statische Erweiterungsklasse für Selektionsmethoden.
	/// </summary>
	public static class Selection
	{
		/// <summary>
		/// Selektiert Entitäten in einem bestimmten Radius einer Koordinate.
		/// </summary>
		/// <param name="ptPoint">Koordinate.</param>
		/// <param name="oFilter">Filter.</param>
		public static SelectionSet AtPoint(Point3d ptPoint,SelectionFilter oFilter=null)
		{
			//Standardradius
			double dblSelectionSize=View.CurrentSize();
			//aktueller Editor
			Editor ed=Docs.CurrentEd;
			//OSNAP-Modus merken
			object psExMode=SysVar.Get("OSMODE");
			//OSNAP-Modus setzen
			SysVar.Set("OSMODE",0);//OSMODE auf 0 setzen, damit kein aktueller ObjectSnap berücksichtigt wird
			//PICKSTYLE-Modus merken
			object psEx=SysVar.Get("PICKSTYLE");
			// Both system variables are restored at the end, so every path through the loop must
			// reach the reset below.
			SysVar.Set("PICKSTYLE",0);//PICKSTYLE auf 0 setzen, damit keine Hatches oder Gruppen selektiert werden
			//zu 1/1000
			double dblMinSize=dblSelectionSize/1e3;
			//zu 1/100
			double dblMaxSize=dblSelectionSize/1e2;
			PromptSelectionResult rst=null;
			SelectionSet oSOut=null;
			// The window starts at a thousandth of the view size and grows by a factor of 1.75 up
			// to a hundredth; for size 1000 that tries 1, 1.75, 3.06 … up to 10 units.
			while(dblMinSize<=dblMaxSize)
			{
				//Limitierende Punkte
				Point3d pt1=new Point3d(ptPoint.X-dblMinSize*0.5,ptPoint.Y-dblMinSize*0.5,ptPoint.Z);
				Point3d pt2=new Point3d(ptPoint.X+dblMinSize*0.5,ptPoint.Y+dblMinSize*0.5,ptPoint.Z);
				try
				{
					if(oFilter!=null)
						rst=ed.SelectCrossingWindow(pt1,pt2,oFilter);
					else
						rst=ed.SelectCrossingWindow(pt1,pt2);//Selektion mit Toleranz
					if(rst!=null&&rst.Status==PromptStatus.OK)
						oSOut=rst.Value;
				}catch(Autodesk.AutoCAD.Runtime.Exception)
				{
					oSOut=null;
					// An API exception ends the search with no result instead of trying larger
					// windows.
					break;
				}
				if(oSOut!=null)
				{
					break;
				}
				// Grows only after an empty pick, so the smallest window that hits anything wins
				// and nearer objects are preferred.
				dblMinSize*=1.75;
			}
			//OSNAP-Modus zurücksetzen
			SysVar.Set("OSMODE",psExMode);
			SysVar.Set("PICKSTYLE",psEx);
			return oSOut;
		}
		/// <summary>
		/// Sucht nach allen Entitäten innerhalb des definierten Polygons, die den Filterkriterien unterliegen.
		/// </summary>
		/// <param name="points">Collection mit 3D-Punktkoordinaten des Polygons.</param>
		/// <param name="filter">Optionaler SelectionFilter</param>
		/// <returns>Gefundene Entitäten.</returns>
		public static System.Collections.Generic.IEnumerable<ObjectId> WindowByFilter(this Point3dCollection points,SelectionFilter filter)
		{
			// A polygon needs at least three corners; fewer yields an empty result without
			// prompting the editor.
			if(points==null||points.Count<3)
				return new ObjectId[]{};
			try
			{
				PromptSelectionResult psr=Docs.CurrentEd.SelectWindowPolygon(points,filter);
				if(psr.Status==PromptStatus.OK&&psr.Value.Count>0)
					return psr.Value.GetObjectIds();
			}catch{}
			return new ObjectId[]{};
		}
	}
}
