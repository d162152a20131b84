/*
 * Checks an XPlan file against the XML schema named in its XPlanFileInfo. Validate first rejects a
 * source marked invalid, then loads the file through a schema-validating reader into an
 * XmlDocument and validates that document again with a handler that writes each error and warning
 * to the console. Only the invalid-file case and thrown exceptions set ErrorMessage; a run without
 * exceptions does not touch it.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using braraVia.SelraTix.XPlanGML;

namespace braraVia.SelraTix.XPlanGML
{
    public class SchemaValidation
    {
        public XPlanFileInfo Source { get; private set; }

        public string ErrorMessage { get; private set; }

        public SchemaValidation(string file) : this(XPlanFileInfo.FromFile(file)) { }

        public SchemaValidation(XPlanFileInfo info)
        {
            Source = info;
        }

        public void Validate()
        {
            if (!Source.IsValid)
            {
                ErrorMessage = "Datei ist ungültig!";
            }
            else
            {
                try
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.Schemas.Add(Source.Schema.Namespace, Source.Schema.LocalSchemaLocation);
                    settings.ValidationType = ValidationType.Schema;

                    // With ValidationType.Schema and no event handler on the settings, a schema
                    // error while loading throws, so such errors reach the catch block and
                    // ErrorMessage rather than the console.
                    XmlReader reader = XmlReader.Create(Source.Filename, settings);

                    XmlDocument document = new XmlDocument();
                    document.Load(reader);

                    XPathNavigator navigator = document.CreateNavigator();

                    ValidationEventHandler validationHandler = new ValidationEventHandler(SchemaValidationHandler);

                    document.Validate(validationHandler);
                } 
                catch (Exception x)
                {
                    ErrorMessage = string.Format("Fehler beim Validieren der Datei: {0}", x.Message);
                }
            }
        }

        private void SchemaValidationHandler(Object sender, ValidationEventArgs e)
        {
            switch (e.Severity)
            {
                case XmlSeverityType.Error:
                    Console.WriteLine("Schema Validation Error: {0}", e.Message);
                    break;
                case XmlSeverityType.Warning:
                    Console.WriteLine("Schema Validation Warning: {0}", e.Message);
                    break;
            }
        }
    }
}
