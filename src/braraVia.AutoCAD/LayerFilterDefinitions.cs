/*
 * Adds nested layer filters to the current drawing from an XML file in the user data folder.
 * CreateFilters finds or adds a root filter named after the product version and loads definitions
 * through FromFile. It then adds a filter built by CreateFilter for each definition whose name is
 * not yet present. The tree is written back only when something was added.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.LayerManager;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.PlottingServices;
using braraVia.SelraTix;
using braraVia.Properties;

namespace braraVia.AutoCAD
{
	[Serializable()]
	[XmlRoot("ScLayerFilterDefinitionFile")]
	public class LayerFilterDefinitons
	{
		public const String FileName = "sc_layerfilter.xml";
		public static String Location { get { return Path.Combine(ScProduct.ScUserData, FileName); } }

		/// <summary>
		/// Each definition is an ScLayerFilterColumn element inside the ScLayerFilterDefinition
		/// array element.
		/// </summary>
		[XmlArray("ScLayerFilterDefinition", IsNullable = false)]
		[XmlArrayItem("ScLayerFilterColumn")]
		public List<LayerFilterDefinition> Items { get; set; }
		
		/// Erzeugt die Layerfilter, wenn nicht bereits vorhanden.
		public static bool CreateFilters()
		{
			bool isFileChanged = false;
			Database oDb = Docs.CurrentDb;
			LayerFilterTree filterTree = oDb.LayerFilters;
			LayerFilterCollection filters = filterTree.Root.NestedFilters;

			LayerFilter oScFilterRoot = null;
			String strScRootFilter = Properties.Version.Name + "-Layer";

			// Gibt es den Layerfilter schon?
			foreach (LayerFilter oColFilter in filters)
			{
				if (oColFilter.Name == strScRootFilter)
				{
					oScFilterRoot = oColFilter;
					break;
				}
			}

			if (oScFilterRoot == null)
			{
				oScFilterRoot = new LayerFilter();
				oScFilterRoot.Name = strScRootFilter;
				filters.Add(oScFilterRoot);
				isFileChanged = true;
			}

			LayerFilterDefinitons oDefs = FromFile(Location);
			if (oDefs != null && oDefs.Items != null && oDefs.Items.Count > 0) // Gibts schon und Benutzerdefinition existiert ?
			{
				// Names are compared upper-cased, so a definition that differs from an existing
				// filter only in case is skipped. A missing file or an empty list adds nothing.
				List<string> oColFilterNames = new List<string>();
				foreach (LayerFilter oColFilter in oScFilterRoot.NestedFilters)
					oColFilterNames.Add(oColFilter.Name.ToUpper());

				foreach (LayerFilterDefinition oFilterValues in oDefs.Items)
				{
					if (!oColFilterNames.Contains(oFilterValues.Name.ToUpper()))
					{
						oScFilterRoot.NestedFilters.Add(oFilterValues.CreateFilter());
						isFileChanged = true;
					}
				}
			}

			// The modified tree has to be assigned back to LayerFilters to reach the database;
			// this step is skipped when nothing changed.
			if (isFileChanged)
				oDb.LayerFilters = filterTree;
			
			return true;
		}
		public static LayerFilterDefinitons FromFile(String strFile)
		{
			LayerFilterDefinitons oDefs = null;
			XmlReaderSettings oSettings = new XmlReaderSettings();
			oSettings.DtdProcessing = DtdProcessing.Ignore;
			try
			{
				if (System.IO.File.Exists(strFile))
				{
					// ReadWrite sharing lets the file be read while it is open elsewhere. Text is
					// decoded as ISO-8859-1 unless a byte order mark names another encoding.
					using (FileStream oFileStream = new FileStream(strFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
					{
						using (TextReader oTextReader = new StreamReader(oFileStream, System.Text.Encoding.GetEncoding("iso-8859-1"), true))
						{
							using (XmlReader oXmlReader = XmlReader.Create(oTextReader, oSettings))
							{
								XmlSerializer oSerializer = new XmlSerializer(typeof(LayerFilterDefinitons));
								object oResult = oSerializer.Deserialize(oXmlReader);
								if (oResult != null)
								{
									oDefs = (LayerFilterDefinitons)oResult;
									foreach (var oItem in oDefs.Items)
									{
										// Removes every backslash, drops a leading quote, and then
										// cuts one quote from a trailing pair. For example,
										// \"NAME==\"A*\"\" becomes NAME=="A*".
										String strFilter = oItem.Filter.Replace("\\", string.Empty);
										if (strFilter[0] == '"') {
											strFilter = strFilter.Substring(1); 
											if (strFilter[strFilter.Length - 1] == '"' && strFilter[strFilter.Length - 2] == '"')
												strFilter = strFilter.Substring(0, strFilter.Length -1);
										}
										oItem.Filter = strFilter;
									}
								}
								oXmlReader.Close();
							}
							oTextReader.Close();
						}
						oFileStream.Close();
					}
				}
			}
			catch (Exception e)
			{
				string msg = e.Message;
			}
			return oDefs;
		}
	}


	[XmlRoot("ScLayerFilterColumn", IsNullable = false)]
	public class LayerFilterDefinition
	{
		[XmlText()]
		public String Filter { get; set; }
		[XmlAttribute("name")]
		public String Name { get; set; }
		[XmlAttribute("type")]
		public Int32 Type { get; set; }

		/// <summary>
		/// If AutoCAD rejects the expression, the filter is still returned, named but without that
		/// expression.
		/// </summary>
		public LayerFilter CreateFilter()
		{
			LayerFilter oCreated = new LayerFilter();
			oCreated.Name = this.Name;
			try
			{
				oCreated.FilterExpression = this.Filter;
			}
			catch (Autodesk.AutoCAD.Runtime.Exception e)
			{
				String strError = e.Message;
			}
			return oCreated;
		}
		public override string ToString() { return this.Name + ": " + this.Filter; }
	}

}
