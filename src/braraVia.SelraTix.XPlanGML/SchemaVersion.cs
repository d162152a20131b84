/*
 * Loads the XPlanGML schema databases, SQLite files named "XPlanGML.v*.db" in the product database
 * folder, into a static list sorted by release. Each schema reads its version metadata when it is
 * built and applies structure updates when its data model version needs them. Features, plans,
 * plan areas, styles, MIME types and domain values are read lazily from the schema database and
 * cached per instance. XML case files are parsed into exchanges and written to the CONV_EXPORT or
 * CONV_IMPORT table, while a shared CancelOperation flag and the ProgressChanged and ErrorOccured
 * events let callers follow or stop the run. XML exports come from a single SQL scalar result, and
 * templates are read from and written back to the object manager's objekte table with the schema
 * database attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using braraVia.ADO;
using braraVia.Common;
using braraVia.SelraTix.XPlanGML.SQL;

namespace braraVia.SelraTix.XPlanGML
{
	/// <summary>
	/// One instance stands for one schema database file, and instances with the same Release
	/// compare equal.
	/// </summary>
	public class SchemaVersion
	{
		/// <summary>
		/// Used by Default through Get, which compares releases with exact double equality, so the
		/// stored release must be exactly this value.
		/// </summary>
		private const double DefaultRelease = 5.4;

		/// <summary>
		/// Shared by all instances, filled by ReadSchemasFromDataDir and kept sorted ascending by
		/// Release.
		/// </summary>
		private static List<SchemaVersion> _Available;

		/// <summary>
		/// Stays null until CheckFeatures first runs, and a forced reread clears and refills the
		/// same list instance.
		/// </summary>
		private List<XFeature> _Features;

		private List<XPlan> _Plans;

		private List<XPlanarea> _Planareas;

		private Dictionary<int, string> _MimeTypes;

		/// <summary>
		/// Cleared by the ObjectsForCases getter on its first load, so Styles is read again
		/// afterwards.
		/// </summary>
		private Dictionary<int, string> _Styles;

		private Dictionary<int, string> _ObjectsForCases;

		/// <summary>
		/// Grows by one entry for each distinct domain name or ID requested through
		/// GetDomainValues, and is never reset here.
		/// </summary>
		private readonly List<XDomainValues> _Domains;

		/// <summary>
		/// Checked between XML elements and between table writes; ImportToExportTable and
		/// ImportToImportTable set it to false at their start and end.
		/// </summary>
		internal bool CancelOperation;

		/// <summary>
		/// Reads all features first and then all attributes, and attaches each attribute to the
		/// feature whose Id matches the attribute's OBJ_ID.
		/// </summary>
		private void CheckFeatures(bool forceReading = false)
		{
			bool flag = this._Features == null || forceReading;
			if (flag)
			{
				bool flag2 = this._Features == null;
				if (flag2)
				{
					this._Features = new List<XFeature>();
				}
				else
				{
					this._Features.Clear();
				}
				string errorInfo;
				DataRecords objects = ADO.SQLite.SelectWithUpperKeys(this.DatabaseFile, ResourceHelper.GetSQL("GetSortedObjectnames", new object[0]), out errorInfo);
				foreach (DataRecord o in objects)
				{
					// Each feature row also carries its plan columns, so every feature gets its
					// own new XPlan rather than one from the Plans cache.
					XFeature item = new XFeature(this, o.GetInt("ID"), o.GetString("OBJ_NAME"), GeometryTypeExtension.ToGeometryType(o.GetInt("OBJ_TOPOL")), new XPlan(o.GetInt("OBJ_PLAN"), o.GetString("PLAN_NAME"), o.GetInt("PLAN_OBJID"), o.GetString("PLAN_OBJNAME")), o.GetString("OBJ_DESC"));
					this._Features.Add(item);
				}
				List<XFeatureAttribute> attributes = new List<XFeatureAttribute>();
				DataRecords records = ADO.SQLite.SelectWithUpperKeys(this.DatabaseFile, ResourceHelper.GetSQL("GetFeatureAttributes", new object[0]), out errorInfo);
				foreach (DataRecord r in records)
				{
					int objId = r.GetInt("OBJ_ID");
					// Find gives null when no loaded feature has this OBJ_ID, and such attributes
					// keep a null owner.
					XFeature owner = this._Features.Find((XFeature f) => f.Id == objId);
					attributes.Add(new XFeatureAttribute(owner, r));
				}
				foreach (XFeature feature in this._Features)
				{
					try
					{
						// Attributes with a null FeatureClass are skipped, and each matched
						// attribute is removed from the pool so that it is added to the first
						// feature with that Id only.
						XFeatureAttribute[] own = (from a in attributes
						where a.FeatureClass != null && a.FeatureClass.Id == feature.Id
						select a).ToArray<XFeatureAttribute>();
						bool flag3 = own.Length > 0;
						if (flag3)
						{
							feature.Attributes.AddRange(own);
							foreach (XFeatureAttribute a in own)
							{
								attributes.Remove(a);
							}
						}
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// Order follows Available, so releases come out ascending, for example 5.1, 5.4, 6.0.
		/// </summary>
		public static IEnumerable<double> AvailableVersions
		{
			get
			{
				return from v in SchemaVersion.Available.AsEnumerable()
				select v.Release;
			}
		}

		public static IEnumerable<SchemaVersion> Available
		{
			get
			{
				// An empty list also triggers a rescan, so with no readable schema files every
				// access scans the folder again.
				bool flag = SchemaVersion._Available == null || SchemaVersion._Available.Count == 0;
				if (flag)
				{
					SchemaVersion.ReadSchemasFromDataDir();
				}
				return SchemaVersion._Available;
			}
		}

		/// <summary>
		/// The list must exist before the scan, because the scan begins by clearing it.
		/// </summary>
		static SchemaVersion()
		{
			SchemaVersion._Available = new List<SchemaVersion>();
			SchemaVersion.ReadSchemasFromDataDir();
		}

		/// <summary>
		/// With suppressReading set, the file's existence is not checked and no metadata is read; a
		/// null or empty path always throws.
		/// </summary>
		private SchemaVersion(string file, bool suppressReading)
		{
			bool flag = string.IsNullOrEmpty(file);
			if (flag)
			{
				throw new ArgumentNullException("file", "Datenbankdatei muss angegeben werden!");
			}
			bool flag2 = !suppressReading && !System.IO.File.Exists(file);
			if (flag2)
			{
				throw new FileNotFoundException("Datenbankdatei nicht gefunden!", file);
			}
			this._Domains = new List<XDomainValues>();
			this.DatabaseFile = file;
			bool flag3 = !suppressReading;
			if (flag3)
			{
				this.ReadVersion();
			}
		}

		/// <summary>
		/// Sets Release without opening the database, so DataModelVersion, DisplayName, Namespace
		/// and SchemaLocation keep their defaults.
		/// </summary>
		internal SchemaVersion(string file, double release) : this(file, true)
		{
			this.DatabaseFile = file;
			this.Release = release;
		}

		/// <summary>
		/// After a successful call ReadSchema has run either way, directly or as the last step of
		/// UpdateStructure.
		/// </summary>
		internal void ReadVersion()
		{
			string errorInfo;
			DataTable version = ADO.SQLite.Select(this.DatabaseFile, ResourceHelper.GetSQL("GetSchemaVersion", new object[0]), out errorInfo);

			// A query error or an empty result means the file is not treated as a schema database.
			bool flag = !string.IsNullOrEmpty(errorInfo);
			if (flag)
			{
				throw new Exception("Keine Datenbank mit XPlanGML-Schema: " + errorInfo);
			}
			bool flag2 = version.Rows.Count == 0;
			if (flag2)
			{
				throw new Exception("Keine Datenbank mit XPlanGML-Schema");
			}
			// Holds the name of the value being converted, so the wrapped exception says which one
			// failed.
			string field = string.Empty;
			try
			{
				DataRow row = version.Rows[0];
				field = "Release";
				this.Release = braraVia.Common.Convert.ToDouble(row[0]);
				field = "DataModelVersion";
				this.DataModelVersion = braraVia.Common.Convert.ToDouble(row[1]);
			}
			catch (Exception ex)
			{
				throw new Exception("Kann die Metadaten der Schemadatenbank nicht auslesen (Parameter: \"" + field + "\")!", ex);
			}
			// The updates needed are worked out from the DataModelVersion just read.
			bool flag3 = this.NeededUpdates.Count<SchemaVersionUpdate>() > 0;
			if (flag3)
			{
				this.UpdateStructure();
			}
			else
			{
				this.ReadSchema();
			}
		}

		/// <summary>
		/// Reads the first row's columns 0 to 4 in a fixed order; an empty result fails at Rows[0]
		/// before field is set, so the message names an empty parameter.
		/// </summary>
		private void ReadSchema()
		{
			string errorInfo;
			DataTable schema = ADO.SQLite.Select(this.DatabaseFile, ResourceHelper.GetSQL("GetSchemaVersionInfo", new object[0]), out errorInfo);

			string field = string.Empty;
			try
			{
				DataRow row = schema.Rows[0];
				field = "Release";
				this.Release = braraVia.Common.Convert.ToDouble(row[0]);
				field = "DataModelVersion";
				this.DataModelVersion = braraVia.Common.Convert.ToDouble(row[1]);
				field = "DisplyName";
				this.DisplayName = row[2].ToString();
				field = "Namespace";
				this.Namespace = row[3].ToString();
				field = "SchemaLocation";
				this.SchemaLocation = row[4].ToString();
			}
			catch (Exception ex)
			{
				throw new Exception("Kann die Metadaten der Schemadatenbank nicht auslesen (Parameter: \"" + field + "\")!", ex);
			}
		}

		/// <summary>
		/// Scans the top folder only and fully reads each file, which can run structure updates on
		/// it; a file that fails is logged through ScError and left out.
		/// </summary>
		internal static void ReadSchemasFromDataDir()
		{
			SchemaVersion._Available.Clear();
			string[] files = Directory.GetFiles(ScProduct.ScProductDb, "XPlanGML.v*.db", SearchOption.TopDirectoryOnly);
			bool flag = files != null && files.Length != 0;
			if (flag)
			{
				foreach (string file in files)
				{
					try
					{
						SchemaVersion item = new SchemaVersion(file, false);
						SchemaVersion._Available.Add(item);
					}
					catch (Exception ex)
					{
						ScError.Add(typeof(SchemaVersion).FullName + "ReadSchemasFromDataDir", "Kann die Datei " + file + " nicht lesen: " + ex.Message, "Fehler");
					}
				}
				// Sorting ascending by Release keeps AvailableVersions in order and makes Get find
				// the first schema of a given release.
				SchemaVersion._Available.Sort((SchemaVersion v1, SchemaVersion v2) => v1.Release.CompareTo(v2.Release));
			}
		}

		/// <summary>
		/// Null when no loaded schema has release 5.4.
		/// </summary>
		public static SchemaVersion Default
		{
			get
			{
				return SchemaVersion.Get(SchemaVersion.DefaultRelease);
			}
		}

		public event ErrorEventHandler ErrorOccured;

		public event ProgressChangedEventHandler ProgressChanged;

		/// <summary>
		/// For release 5.4 this gives "XPL54ID"; GetFieldName builds the prefix.
		/// </summary>
		public string IdField
		{
			get
			{
				return this.GetFieldName("ID");
			}
		}

		public string DescField
		{
			get
			{
				return this.GetFieldName("DESC");
			}
		}

		public string NameField
		{
			get
			{
				return this.GetFieldName("NAME");
			}
		}

		public IEnumerable<XFeature> Features
		{
			get
			{
				this.CheckFeatures(false);
				return this._Features;
			}
		}

		/// <summary>
		/// The order is always name, description, ID.
		/// </summary>
		public string[] Fields
		{
			get
			{
				return new string[]
				{
					this.NameField,
					this.DescField,
					this.IdField
				};
			}
		}

		/// <summary>
		/// This also clears the styles cache, so the Styles getter loads it again on its next
		/// access. A duplicate ID in the query result throws when the
		/// entry is added.
		/// </summary>
		public IDictionary<int, string> ObjectsForCases
		{
			get
			{
				bool flag = this._ObjectsForCases == null;
				if (flag)
				{
					this._ObjectsForCases = new Dictionary<int, string>();
					this._Styles = null;
					string errorInfo;
					// Duplicate IDs in this result make Dictionary.Add throw, as the summary
					// states.
					DataRecords features = ADO.SQLite.SelectWithUpperKeys(this.DatabaseFile, ResourceHelper.GetSQL("GetObjectsForCases", new object[0]), out errorInfo);

					foreach (DataRecord f in features)
					{
						this._ObjectsForCases.Add(f.GetInt("ID"), f.GetString("OBJ_NAME"));
					}
				}
				return this._ObjectsForCases;
			}
		}

		/// <summary>
		/// Read once and then served from the cache; the plan list is sorted by the query.
		/// </summary>
		public IEnumerable<XPlan> Plans
		{
			get
			{
				bool flag = this._Plans == null;
				if (flag)
				{
					this._Plans = new List<XPlan>();
					string errorInfo;
					DataRecords plans = ADO.SQLite.SelectWithUpperKeys(this.DatabaseFile, ResourceHelper.GetSQL("GetSortedPlannames", new object[0]), out errorInfo);

					foreach (DataRecord p in plans)
					{
						this._Plans.Add(new XPlan(p.GetInt("ID"), p.GetString("PLAN_NAME"), p.GetInt("PLAN_OBJID"), p.GetString("OBJ_NAME")));
					}
				}
				return this._Plans;
			}
		}

		/// <summary>
		/// Read once and then served from the cache, with one entry per row of the sorted query.
		/// </summary>
		public IEnumerable<XPlanarea> Planareas
		{
			get
			{
				bool flag = this._Planareas == null;
				if (flag)
				{
					this._Planareas = new List<XPlanarea>();
					string errorInfo;
					DataRecords planareas = ADO.SQLite.SelectWithUpperKeys(this.DatabaseFile, ResourceHelper.GetSQL("GetSortedPlanareanames", new object[0]), out errorInfo);

					foreach (DataRecord p in planareas)
					{
						this._Planareas.Add(new XPlanarea(p.GetInt("ID"), p.GetString("OBJ_NAME")));
					}
				}
				return this._Planareas;
			}
		}

		public string DisplayName { get; private set; }

		public string Namespace { get; private set; }

		public string SchemaLocation { get; private set; }

		public double Release { get; private set; }

		/// <summary>
		/// Two decimals, with a comma separator replaced by a dot, so 5.4 gives "5.40" under any
		/// culture.
		/// </summary>
		public string ReleaseString
		{
			get
			{
				return string.Format("{0:0.00}", this.Release).Replace(',', '.');
			}
		}

		/// <summary>
		/// Trailing '0' and '.' characters are trimmed, so "5.40" gives "5.4" and "6.00" gives "6".
		/// </summary>
		public string ReleaseName
		{
			get
			{
				return this.ReleaseString.TrimEnd(new char[]
				{
					'0',
					'.'
				});
			}
		}

		public double DataModelVersion { get; private set; }

		/// <summary>
		/// Recomputed on every access from the current DataModelVersion.
		/// </summary>
		private IEnumerable<SchemaVersionUpdate> NeededUpdates
		{
			get
			{
				return SchemaVersionUpdate.GetNeededUpdatesFor(this.DataModelVersion);
			}
		}

		/// <summary>
		/// Builds a path such as Schemas\XPlanGML_5.40\XPlanung-Operationen.xsd under the data path
		/// and returns the file URI's AbsolutePath, which uses forward slashes and
		/// percent-escaping.
		/// </summary>
		public string LocalSchemaLocation
		{
			get
			{
				string file = Path.Combine(ScProduct.ScProductDataPath, "Schemas\\XPlanGML_" + this.ReleaseString, "XPlanung-Operationen.xsd");
				Uri uri = new Uri(file);
				return uri.AbsolutePath;
			}
		}

		/// <summary>
		/// Maps style ID to NAME; a duplicate ID throws on Add.
		/// </summary>
		public IDictionary<int, string> Styles
		{
			get
			{
				bool flag = this._Styles == null;
				if (flag)
				{
					this._Styles = new Dictionary<int, string>();
					string errorInfo;
					DataRecords features = ADO.SQLite.SelectWithUpperKeys(this.DatabaseFile, ResourceHelper.GetSQL("GetStyleIds", new object[0]), out errorInfo);
					foreach (DataRecord f in features)
					{
						this._Styles.Add(f.GetInt("ID"), f.GetString("NAME"));
					}
				}
				return this._Styles;
			}
		}

		/// <summary>
		/// Maps ID to ATT_VALUE; a duplicate ID throws on Add.
		/// </summary>
		public IDictionary<int, string> MimeTypes
		{
			get
			{
				bool flag = this._MimeTypes == null;
				if (flag)
				{
					this._MimeTypes = new Dictionary<int, string>();
					string errorInfo;
					DataRecords features = ADO.SQLite.SelectWithUpperKeys(this.DatabaseFile, ResourceHelper.GetSQL("GetMimeTypeIds", new object[0]), out errorInfo);
					foreach (DataRecord f in features)
					{
						this._MimeTypes.Add(f.GetInt("ID"), f.GetString("ATT_VALUE"));
					}
				}
				return this._MimeTypes;
			}
		}

		public string XDataName
		{
			get
			{
				// The dots in the trimmed release name become underscores. For example, 5.4 gives
				// "SELRATIX_XP5_4".
				return "SELRATIX_XP" + this.ReleaseName.Replace('.', '_');
			}
		}

		public string DatabaseFile { get; private set; }

		/// <summary>
		/// Reads the current templates with GetTemplates first, then writes them back into the
		/// objekte columns in one transaction; any error is wrapped in an
		/// InvalidOperationException.
		/// </summary>
		public void CreateTemplates()
		{
			IEnumerable<XTemplate> oldTemplates = this.GetTemplates();
			try
			{
				using (SQLiteConnection connection = ADO.SQLite.Open(ObjectManager.Database))
				{
					connection.Open();
					using (SQLiteTransaction transaction = connection.BeginTransaction())
					{
						List<string> columns = new List<string>();
						using (SQLiteCommand command = connection.CreateCommand())
						{
							// Each result row describes one column of objekte, with the column
							// name at ordinal 1.
							command.CommandText = "pragma table_info(objekte)";
							using (SQLiteDataReader reader = command.ExecuteReader())
							{
								while (reader.Read())
								{
									columns.Add(reader.GetString(1));
								}
							}
						}
						// Only plan types that occur among the read templates are handled, each
						// once.
						foreach (XPlanType plantype in (from t in oldTemplates
						select t.PlanType).Distinct<XPlanType>())
						{
							using (SQLiteCommand command2 = connection.CreateCommand())
							{
								string field = this.GetFieldName("TEMPLATE") + XPlanTypeExtension.GetFieldExtension(plantype);
								// A plan type whose template column is missing from objekte is
								// skipped without error.
								bool flag = columns.Contains(field);
								if (flag)
								{
									command2.CommandText = string.Concat(new string[]
									{
										"update objekte set ",
										field,
										"=@template where code_nr=@code and uniqueid=@prof"
									});
									// The parameters are created once per plan type, and only
									// their values change for each template.
									command2.Parameters.Add("@prof", DbType.String);
									command2.Parameters.Add("@code", DbType.String);
									command2.Parameters.Add("@template", DbType.String);
									// Templates with an empty Template value are not written.
									foreach (XTemplate item in (from t in oldTemplates
									where t.PlanType == plantype && !string.IsNullOrEmpty(t.Template)
									select t).ToArray<XTemplate>())
									{
										command2.Parameters["@prof"].Value = item.Object.Prof;
										command2.Parameters["@code"].Value = item.Object.Code;
										command2.Parameters["@template"].Value = item.Template;
										command2.ExecuteNonQuery();
									}
								}
							}
						}
						// The commit runs only after every plan type is done, so an exception
						// earlier disposes the transaction without committing.
						transaction.Commit();
					}
					connection.Close();
				}
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("Es ist ein Fehler aufgetreten: " + ex.Message, ex);
			}
		}

		/// <summary>
		/// The default "1=1" selects every row, and the condition text goes straight into the SQL
		/// resource.
		/// </summary>
		public bool ExportFromExportTable(string strFile, string condition = null)
		{
			bool flag = string.IsNullOrEmpty(condition);
			if (flag)
			{
				condition = "1=1";
			}
			return this.WriteXmlResultToFile(strFile, "GetExportXmlString", condition);
		}

		public bool ExportFromImportTable(string strFile, XImportSchema schema, string condition = null)
		{
			bool flag = string.IsNullOrEmpty(condition);
			if (flag)
			{
				condition = "1=1";
			}
			bool flag2 = schema != null;
			if (flag2)
			{
				// With schema ID 3 and no condition this gives "SCHEMA_ID=3 and (1=1)"; the
				// parentheses keep an OR in the caller's condition inside the schema filter.
				condition = "SCHEMA_ID=" + schema.Id.ToString() + " and (" + condition + ")";
			}
			return this.WriteXmlResultToFile(strFile, "GetImportXmlString", condition);
		}

		/// <summary>
		/// Returns true only when the scalar query gave a value and the file was written; query and
		/// file errors are swallowed and give false.
		/// </summary>
		private bool WriteXmlResultToFile(string strFile, string sqlfile, string condition)
		{
			bool result = false;
			bool flag = System.IO.File.Exists(this.DatabaseFile);
			if (flag)
			{
				object objRes = null;
				using (SQLiteConnection connection = ADO.SQLite.Open(this.DatabaseFile))
				{
					connection.Open();
					try
					{
						using (SQLiteCommand command = connection.CreateCommand())
						{
							command.CommandText = ResourceHelper.GetSQL(sqlfile, new object[]
							{
								condition
							});
							// The SQL resource is expected to return the whole XML document as one
							// scalar value.
							objRes = command.ExecuteScalar();
						}
					}
					catch
					{
					}
					connection.Close();
				}
				bool flag2 = objRes != null;
				if (flag2)
				{
					try
					{
						// FileMode.Create replaces an existing file at this path.
						using (FileStream stream = new FileStream(strFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
						{
							XmlWriterSettings settings = new XmlWriterSettings
							{
								Encoding = System.Text.Encoding.UTF8
							};
							using (XmlWriter writer = XmlWriter.Create(stream, settings))
							{
								// WriteRaw passes the string through unchanged, so the text is
								// written as UTF-8 without being parsed or checked.
								writer.WriteRaw(objRes.ToString());
								writer.Close();
							}
							stream.Close();
							result = true;
						}
					}
					catch
					{
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Only a root element XCases with a version attribute is processed. Any other root gives
		/// an empty list and no error. A version that matches no installed schema is reported as a
		/// mismatch with the current schema.
		/// </summary>
		public XExchanges ImportFromXml(string strFile, XImportSchema schema = null)
		{
			bool flag = string.IsNullOrEmpty(strFile);
			if (flag)
			{
				throw new ArgumentNullException("strFile", "Datei nicht angegeben");
			}
			bool flag2 = !System.IO.File.Exists(strFile);
			if (flag2)
			{
				throw new FileNotFoundException("Datei nicht gefunden: " + strFile, strFile);
			}
			XExchanges list = new XExchanges();
			// The file is opened with FileShare.ReadWrite, so other processes may keep it open for
			// writing.
			using (FileStream stream = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				XDocument xdoc = XDocument.Load(stream);
				bool flag3 = xdoc.Root.Name == "XCases" && xdoc.Root.HasAttributes && xdoc.Root.Attribute("version") != null;
				if (flag3)
				{
					XAttribute vAttrib = xdoc.Root.Attribute("version");
					string vers = vAttrib.Value;
					// Get uses exact equality, so the version text must convert to a release that
					// is loaded.
					SchemaVersion schemaFile = SchemaVersion.Get(braraVia.Common.Convert.ToDouble(vers));
					// Equals compares releases only, so any loaded schema with the same release is
					// accepted.
					bool flag4 = schemaFile != null && schemaFile.Equals(this);
					if (flag4)
					{
						XCases cases = this.GetCases();
						IEnumerable<XElement> cs = xdoc.Root.Elements("XCase");
						int total = cs.Count<XElement>();
						int count = 0;
						foreach (XElement element in cs)
						{
							bool cancelOperation = this.CancelOperation;
							if (cancelOperation)
							{
								break;
							}
							string id = null;
							string code = null;
							string text = null;
							count++;
							ProgressChangedEventHandler progressChanged = this.ProgressChanged;
							if (progressChanged != null)
							{
								// Percent is integer division on the 1-based count, for example
								// element 3 of 8 gives 37.
								progressChanged(this, new ProgressChangedEventArgs(count * 100 / total, element));
							}
							XElement scobj = element.Element("SCObj");
							bool flag5 = scobj != null;
							if (flag5)
							{
								id = scobj.Attribute("profile").Value;
								code = scobj.Attribute("code").Value;
								bool flag6 = !string.IsNullOrEmpty(scobj.Value);
								if (flag6)
								{
									text = scobj.Value;
								}
							}
							XCase c = null;
							try
							{
								// A failure while building or matching a case is reported through
								// ErrorOccured, and the element is skipped.
								c = new XCase(this, element);
								bool flag7 = !this.CancelOperation && c != null;
								if (flag7)
								{
									c = cases.GetOrCreateCaseLike(c);
								}
								else
								{
									// Cancellation after the case is built ends the loop without
									// adding that case.
									break;
								}
							}
							catch (Exception ex)
							{
								bool flag8 = this.ErrorOccured != null;
								if (flag8)
								{
									this.ErrorOccured(this, new ErrorEventArgs(ex));
								}
								continue;
							}
							bool flag9 = !this.CancelOperation && c != null;
							if (flag9)
							{
								XExchange e = new XExchange(0, schema, new ScCode(id, code), c, text);
								list.Add(e);
							}
						}
					}
					else
					{
						throw new Exception(string.Concat(new string[]
						{
							"Die XPlan-Objekte der gewählten Datei passen nicht zum aktuellen Schema: ",
							(schemaFile != null) ? schemaFile.ReleaseString : vers,
							" (Datei) <> ",
							this.ReleaseString,
							" (aktuell)"
						}));
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Returns the parsed exchanges minus those whose table write reported an error, and
		/// cancelling keeps the ones not yet written in the list.
		/// </summary>
		public IEnumerable<XExchange> ImportToExportTable(string strFile)
		{
			this.CancelOperation = false;
			XExchanges incomplete = this.ImportFromXml(strFile, null);
			bool flag = !this.CancelOperation && incomplete.Count > 0;
			if (flag)
			{
				string sql = "select max(id) from conv_export";
				int total = incomplete.Count;
				int c = 0;
				// The loop runs over a copy, so removing failed exchanges from the list is
				// allowed.
				foreach (XExchange e in incomplete.ToList<XExchange>())
				{
					bool cancelOperation = this.CancelOperation;
					if (cancelOperation)
					{
						break;
					}
					ProgressChangedEventHandler progressChanged = this.ProgressChanged;
					if (progressChanged != null)
					{
						// Post-increment makes the first report 0 percent, so 4 exchanges report
						// 0, 25, 50 and 75.
						progressChanged(this, new ProgressChangedEventArgs(c++ * 100 / total, e));
					}
					string errorInfo;
					object id = ADO.SQLite.ExecuteScalar(this.DatabaseFile, sql + e.ExportTableCondition, out errorInfo);
					// max(id) over no matching rows yields NULL, so DBNull.Value means no existing
					// row and an insert follows.
					bool flag2 = id == DBNull.Value;
					if (flag2)
					{
						ADO.SQLite.Insert(this.DatabaseFile, "CONV_EXPORT", e.ExportTableRecord, ref errorInfo, false);
					}
					else
					{
						// An existing export row gets only its CASE_ID changed.
						ADO.SQLite.Update(this.DatabaseFile, "CONV_EXPORT", "ID", id, "CASE_ID", e.Case.Id, ref errorInfo);
					}
					bool flag3 = !string.IsNullOrEmpty(errorInfo);
					if (flag3)
					{
						incomplete.Remove(e);
					}
				}
			}
			this.CancelOperation = false;
			return incomplete;
		}

		/// <summary>
		/// Works like ImportToExportTable, but needs a target schema and replaces the whole
		/// matching import row.
		/// </summary>
		public IEnumerable<XExchange> ImportToImportTable(string strFile, XImportSchema schema)
		{
			bool flag = schema == null;
			if (flag)
			{
				throw new ArgumentNullException("schema", "Ziel-Schema muss angegeben werden!");
			}
			this.CancelOperation = false;
			XExchanges incomplete = this.ImportFromXml(strFile, schema);
			bool flag2 = !this.CancelOperation && incomplete.Count > 0;
			if (flag2)
			{
				string sql = "select max(id) from conv_import";
				int total = incomplete.Count;
				int c = 0;
				foreach (XExchange e in incomplete.ToList<XExchange>())
				{
					bool cancelOperation = this.CancelOperation;
					if (cancelOperation)
					{
						break;
					}
					ProgressChangedEventHandler progressChanged = this.ProgressChanged;
					if (progressChanged != null)
					{
						progressChanged(this, new ProgressChangedEventArgs(c++ * 100 / total, e));
					}
					string errorInfo;
					object id = ADO.SQLite.ExecuteScalar(this.DatabaseFile, sql + e.ImportTableCondition, out errorInfo);
					bool flag3 = id == DBNull.Value;
					if (flag3)
					{
						ADO.SQLite.Insert(this.DatabaseFile, "CONV_IMPORT", e.ImportTableRecord, ref errorInfo, false);
					}
					else
					{
						// Unlike the export path, the full ImportTableRecord is written over the
						// existing row.
						ADO.SQLite.Update(this.DatabaseFile, "CONV_IMPORT", "ID", id, e.ImportTableRecord, ref errorInfo);
					}
					bool flag4 = !string.IsNullOrEmpty(errorInfo);
					if (flag4)
					{
						incomplete.Remove(e);
					}
				}
			}
			this.CancelOperation = false;
			return incomplete;
		}

		/// <summary>
		/// Exact double comparison; gives null when no loaded schema has this release.
		/// </summary>
		public static SchemaVersion Get(double version)
		{
			return SchemaVersion.Available.FirstOrDefault((SchemaVersion v) => v.Release == version);
		}

		/// <summary>
		/// Each call creates a new XCases.
		/// </summary>
		public XCases GetCases()
		{
			XCases cases = new XCases(this, null);
			return cases;
		}

		/// <summary>
		/// Profile and code have their quotes escaped, and the plan type goes in as its integer
		/// value; the result is the first row's first column, or null when there is no row or no
		/// table.
		/// </summary>
		public int? GetCaseId(ScCode code, PlanType plan)
		{
			int? id = null;
			string sql = ResourceHelper.GetSQL("GetCaseForScObject", new object[]
			{
				SchemaVersion.EscapeSql(code.Prof),
				SchemaVersion.EscapeSql(code.Code),
				(int)plan
			});
			string err;
			DataTable res = ADO.SQLite.Select(this.DatabaseFile, sql, out err);
			bool flag = res != null;
			if (flag)
			{
				using (res)
				{
					bool flag2 = res.Rows.Count > 0;
					if (flag2)
					{
						DataRow row = res.Rows[0];
						id = new int?(System.Convert.ToInt32(row[0]));
					}
				}
			}
			return id;
		}

		/// <summary>
		/// Results keep the order of Features, not the query order, and child IDs without a loaded
		/// feature are dropped.
		/// </summary>
		public XFeature[] GetChildren(XFeature ftype)
		{
			List<int> ids = new List<int>();
			string err;
			object[] vValues = ADO.SQLite.Values(this.DatabaseFile, ResourceHelper.GetSQL("GetChildIdsForObject", new object[]
			{
				ftype.Id
			}), out err);
			bool flag = vValues != null;
			if (flag)
			{
				ids.AddRange(from v in vValues
				select System.Convert.ToInt32(v));
			}
			return this.Features.Where((XFeature f) => ids.Contains(f.Id)).ToArray<XFeature>();
		}

		/// <summary>
		/// The cache lookup compares names case-sensitively, and a miss creates, caches and returns
		/// a new entry.
		/// </summary>
		public XDomainValues GetDomainValues(string domainname)
		{
			bool flag = !this._Domains.Any((XDomainValues d) => d.DomainName == domainname);
			XDomainValues result;
			if (flag)
			{
				XDomainValues dom = new XDomainValues(this, domainname);
				this._Domains.Add(dom);
				result = dom;
			}
			else
			{
				result = this._Domains.FirstOrDefault((XDomainValues d) => d.DomainName == domainname);
			}
			return result;
		}

		/// <summary>
		/// Same caching as the name overload, keyed by DomainId.
		/// </summary>
		public XDomainValues GetDomainValues(int domainid)
		{
			bool flag = !this._Domains.Any((XDomainValues d) => d.DomainId == domainid);
			XDomainValues result;
			if (flag)
			{
				XDomainValues dom = new XDomainValues(this, domainid);
				this._Domains.Add(dom);
				result = dom;
			}
			else
			{
				result = this._Domains.FirstOrDefault((XDomainValues d) => d.DomainId == domainid);
			}
			return result;
		}

		/// <summary>
		/// Loads features if needed; null when none matches.
		/// </summary>
		public XFeature GetFeatureById(int id)
		{
			this.CheckFeatures(false);
			return this._Features.Find((XFeature f) => f.Id == id);
		}

		public XFeature GetFeatureByName(string fname)
		{
			this.CheckFeatures(false);
			// Names are compared case-insensitively by upper-casing both sides.
			return this._Features.Find((XFeature f) => f.Name.ToUpper() == fname.ToUpper());
		}

		private string GetFieldName(string field)
		{
			// From 6.0 on the release is formatted with one decimal, so 6.0 gives "XPL60"; below
			// it the trimmed name is used, so 5.4 gives "XPL54".
			return "XPL" + ((this.Release >= 6.0) ? string.Format("{0:0.0}", this.Release).Replace(',', '.').Replace(".", string.Empty) : this.ReleaseName.Replace(".", string.Empty)) + field;
		}

		/// <summary>
		/// Gives -1 when no feature has this name, compared case-insensitively.
		/// </summary>
		public int GetObjIdFromObjName(string name)
		{
			XFeature feature = (from o in this.Features.Where((XFeature o) => o.Name.ToUpper() == name.ToUpper())
			select o).FirstOrDefault<XFeature>();
			bool flag = feature != null;
			int result;
			if (flag)
			{
				result = feature.Id;
			}
			else
			{
				result = -1;
			}
			return result;
		}

		public XFeature[] GetParents(XFeature ftype)
		{
			List<int> ids = new List<int>();
			string err;
			object[] vValues = ADO.SQLite.Values(this.DatabaseFile, ResourceHelper.GetSQL("GetParentIdsForObject", new object[]
			{
				ftype.Id
			}), out err);
			bool flag = vValues != null;
			if (flag)
			{
				ids.AddRange(from v in vValues
				select System.Convert.ToInt32(v));
			}
			return this.Features.Where((XFeature f) => ids.Contains(f.Id)).ToArray<XFeature>();
		}

		/// <summary>
		/// Empty or null text becomes the fragment "is null", otherwise " = 'text'" with its quotes
		/// escaped; a DBNull result comes back as an empty string.
		/// </summary>
		public string GetPPOAttNameForScObject(string profile, string code, string text = null)
		{
			string	sql = ResourceHelper.GetSQL("GetPPOAttNameForScObject", 
				new object[]
				{
					SchemaVersion.EscapeSql(profile), 
					SchemaVersion.EscapeSql(code),
					string.IsNullOrEmpty(text) ? "is null" : " = '" + SchemaVersion.EscapeSql(text) + "'"
				});
			string errorInfo;
			object column1 = ADO.SQLite.ExecuteScalar(this.DatabaseFile, sql, out errorInfo);
			return column1 != null ? column1.ToString() : null;
		}

		private static string EscapeSql(string value)
		{
			// Doubles single quotes, so "a'b" becomes "a''b"; null stays null.
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Attaches the schema database as xdb to the object manager connection and reads templates
		/// for BPlan and FPlan when objekte has the matching ID column.
		/// </summary>
		public IEnumerable<XTemplate> GetTemplates()
		{
			List<XTemplate> templates = new List<XTemplate>();
			try
			{
				using (SQLiteConnection connection = ADO.SQLite.Open(ObjectManager.Database))
				{
					connection.Open();
					using (SQLiteCommand command = connection.CreateCommand())
					{
						List<string> columns = new List<string>();
						command.CommandText = "pragma table_info(objekte)";
						using (SQLiteDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								columns.Add(reader.GetString(1));
							}
						}
						// The path is escaped so that a quote in it cannot end the SQL literal.
						command.CommandText = string.Format("attach database '{0}' as xdb", SchemaVersion.EscapeSql(this.DatabaseFile));
						command.ExecuteNonQuery();
						XPlanType[] plantypes = new XPlanType[]
						{
							XPlanType.BPlan,
							XPlanType.FPlan
						};
						for (int i = 0; i < plantypes.Length; i++)
						{
							XPlanType pt = plantypes[i];
							string field = this.GetFieldName("ID") + XPlanTypeExtension.GetFieldExtension(pt);
							bool flag = columns.Contains(field);
							if (flag)
							{
								command.CommandText = string.Format(ResourceHelper.GetSQL("GetTemplates", new object[]
								{
									field,
									XPlanTypeExtension.GetPlanClassName(pt).Substring(0, 1)
								}), new object[0]);
								using (SQLiteDataReader reader2 = command.ExecuteReader())
								{
									while (reader2.Read())
									{
										templates.Add(new XTemplate(reader2.GetString(0), reader2.GetString(1), pt, reader2.GetString(2)));
									}
								}
							}
						}
						// Detaching is skipped when an earlier step throws; the connection is then
						// disposed without it.
						command.CommandText = "detach database xdb";
						command.ExecuteNonQuery();
					}
					connection.Close();
				}
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("Es ist ein Fehler aufgetreten: " + ex.Message, ex);
			}
			return templates;
		}

		/// <summary>
		/// Runs the resource script against the schema database, and its error text is not
		/// examined.
		/// </summary>
		public void InsertMandatoryAttributes()
		{
			string errorInfo;
			ADO.SQLite.Execute(this.DatabaseFile, ResourceHelper.GetSQL("InsertMandatoryAttributes", new object[0]), out errorInfo);
		}

		public void RebuildInheritance()
		{
			string errorInfo;
			ADO.SQLite.Execute(this.DatabaseFile, ResourceHelper.GetSQL("RebuildObjectInheritance", new object[0]), out errorInfo);
		}

		/// <summary>
		/// Runs every statement of each needed update in order and ignores statement failures; then
		/// it rebuilds inheritance and adds mandatory attributes.
		/// </summary>
		public void UpdateStructure()
		{
			foreach (SchemaVersionUpdate su in this.NeededUpdates)
			{
				foreach (string statement in su.UpdateStatements)
				{
					try
					{
						string sql = ResourceHelper.GetSQL(statement, new object[0]);
						string errorInfo;
						ADO.SQLite.Execute(this.DatabaseFile, sql, out errorInfo);
					}
					catch (Exception)
					{
					}
				}
			}
			this.RebuildInheritance();
			this.InsertMandatoryAttributes();
			// Rereading last makes Release and DataModelVersion reflect the upgraded database.
			this.ReadSchema();
		}

		public override bool Equals(object obj)
		{
			// Needs the exact SchemaVersion type and an equal Release, so two files with one
			// release are equal.
			return obj != null && obj.GetType() == typeof(SchemaVersion) && this.Release.Equals(((SchemaVersion)obj).Release);
		}

		public override int GetHashCode()
		{
			// Hashes Release only, which matches Equals.
			return this.Release.GetHashCode();
		}

		public override string ToString()
		{
			// Invariant two-decimal text, for example 5.4 gives "5.40", like ReleaseString.
			return this.Release.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
