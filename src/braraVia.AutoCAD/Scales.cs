using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Instanziierbare Liste zur Kenntnisnahme/äusserung verfügbarer Annotationsskalas.
	/// </summary>
	public class Scales:List<AnnotationScale>
	{
		/// <summary>
		/// Name der AnnotationScale-Kollektion.
		/// </summary>
		public const string CollectionName="ACDB_ANNOTATIONSCALES";
		/// <summary>
		/// Liest verfügbare Annotationsskalas einer Zeichnung ein.
		/// </summary>
		/// <param name="oDb">Zeichnung.</param>
		public Scales(Database oDb)
		{
			try
			{
				ObjectContextManager ocm=oDb.ObjectContextManager;
				if(ocm!=null)
				{
					// The annotation scales live in the context collection named CollectionName; a
					// drawing without it simply yields an empty list.
					ObjectContextCollection ocList=ocm.GetContextCollection(Scales.CollectionName);
					//abbrechen, falls keine Sammlung geholt werden kann
					if(ocList==null)
						return;
					foreach(ObjectContext oc in ocList)
					{
						if(oc is AnnotationScale)
							this.Add((AnnotationScale)oc);
					}
				}
			}catch{}
		}
		/// <summary>
		/// Fügt eine Annotationsskale hinzu.
		/// </summary>
		/// <param name="oDb">Datenbank.</param>
		/// <param name="name">Name der Skale.</param>
		/// <param name="psunits">Papiereinheit; 0 - Editierbare Skale</param>
		/// <param name="msunits">Zeichnungseinheit; 0 - Editierbare Skale</param>
		public static bool Add(Database oDb,string name,double psunits,double msunits)
		{
			try
			{
				ObjectContextManager	ocm=oDb.ObjectContextManager;
				if(ocm!=null)
				{
					ObjectContextCollection ocList=ocm.GetContextCollection(Scales.CollectionName);
					//abbrechen, falls keine Sammlung geholt werden kann
					if(ocList==null)
						return false;
					// An existing scale with this name is updated in place rather than duplicated,
					// and the call still reports success.
					if(ocList.HasContext(name))
					{
						//bestehende Skale setzen
						AnnotationScale exScale=ocList.GetContext(name) as AnnotationScale;
						// The cast may yield null if the context is not an AnnotationScale; the
						// exception that follows is swallowed and false is returned.
						exScale.PaperUnits=psunits;
						exScale.DrawingUnits=msunits;
						return true;
					}
					if(!ocList.HasContext(name))
					{
						AnnotationScale newScale=new AnnotationScale();
						newScale.Name=name;
						newScale.PaperUnits=psunits;
						newScale.DrawingUnits=msunits;
						ocList.AddContext(newScale);
						return true;
					}
				}
			}catch(System.Exception)
			{
			}
			// Reached when there is no context manager, no collection, or any exception occurred.
			return false;
		}
	}
}
