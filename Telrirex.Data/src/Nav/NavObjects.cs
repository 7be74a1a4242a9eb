/*
 * Reads exported table-object text with regular expressions into a table details dictionary, and
 * loads or saves that dictionary as schema-validated XML. LoadObjectsFromFile reads the whole
 * stream and splits it into tables. For each table it takes the drilldown and lookup form ids from
 * the properties, then gathers each field's table relations and calc formula before adding the
 * field and then the table. Load validates against an embedded schema through CreateXmlReader and
 * uses the version attribute to decide where the data sits; Write produces the versioned form. The
 * constructor compiles the regexes once per instance, and only the text path uses them.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using Telrirex.Data.Shared.Nav;
using Telrirex.Data.Shared.Nav.Resources;
using GartaDex;
using Regex = GartaDex.Regex;

namespace Telrirex.Data.Nav
{
    internal class NavObjects
    {
        public const string XmlStartElement = "navObjects";
        public const string XmlVersionAttribute = "version";
        private const string XmlNamespace = "http://www.belrotia.com/NavObjects";
        private const string SchemaName = "NavObjectsSchema";
        private const string CurrentXmlSchemaVersion = "2";
        /// <summary>
        /// This pattern and the next capture everything after DrillDownFormID= or LookupFormID= up
        /// to the next semicolon. The captured id is trimmed when stored.
        /// </summary>
        private const string DrilldownFormPattern = @"DrillDownFormID=(?<DrilldownForm>[^;]+);";
        private const string LookupFormPattern = @"LookupFormID=(?<LookupForm>[^;]+);";
        /// <summary>
        /// Matches one field entry of the form { number ; ; name ; ... } with the second slot
        /// empty, ending at the first closing brace. For example, { 1 ; ;No. ;Code20 } gives
        /// FieldNumber 1 and FieldName "No. ", which is trimmed later.
        /// </summary>
        private const string FieldPattern = @"\{[\s]*(?<FieldNumber>[\d]+)[\s]*;[\s]*;(?<FieldName>[^;]+);.*?\}";
        /// <summary>
        /// Captures the formula up to the first semicolon or closing brace. The formula may span
        /// lines, but it stops at the first ; inside it.
        /// </summary>
        private const string CalcFormulaPattern = @"CalcFormula=(?<CalcFormula>[^;\}]+)[;\}]";
        /// <summary>
        /// Finds each field referenced as =FIELD(x), =FIELD(FILTER(x)) or =FIELD(UPPERLIMIT(x)) and
        /// captures x. For example, No.=FIELD(No.),Date=FIELD(FILTER(Date Filter)) yields No. and
        /// Date Filter.
        /// </summary>
        private const string UsedFieldPattern = "=FIELD\\((FILTER\\((?<UsedField>[^\\)]+)|UPPERLIMIT\\((?<UsedField>[^\\)]+)|(?<UsedField>[^\\)]+))\\)";
        /// <summary>
        /// Matches TableRelation=IF together with its ELSE IF and ELSE branches. Each branch's text
        /// is one capture of the Condition group, and the whole match ends at ; or }.
        /// </summary>
        private const string ConditionalPattern = "[;\\s]+TableRelation=IF[\\s]+(?<Condition>.+?)([\\s]*ELSE IF(?<Condition>.+?))*([\\s]*ELSE(?<Condition>.+?))?[;\\}]";
        /// <summary>
        /// Splits the file into tables: number, name, then the OBJECT-PROPERTIES, PROPERTIES and
        /// FIELDS blocks in that order, up to KEYS. With Singleline, the lazy groups can span
        /// lines; each properties block stops at its first closing brace, and Fields runs to the
        /// brace just before KEYS.
        /// </summary>
        private const string ObjectFilePattern = @"OBJECT Table (?<TableNumber>[\d]+)[\s]+(?<TableName>[^{\r\n]+)[\s]*\{[\s]*OBJECT-PROPERTIES[\s]*\{(?<ObjectProperties>.*?)\}[\s]*PROPERTIES[\s]*\{(?<Properties>.*?)\}[\s]*FIELDS[\s]*\{[\s]*(?<Fields>.*?)[\s]*\}[\s]*KEYS";
        /// <summary>
        /// Matches a plain relation: a quoted or bare table name, an optional .field and an
        /// optional WHERE list. Only Name=FIELD(Other) entries fill Base and Link, one capture each
        /// in the same order; CONST and FILTER entries match but are not captured. For example,
        /// ;TableRelation=Customer WHERE (Code=FIELD(Cust Code)); gives RelatedTable Customer, no
        /// RelatedField, Base Code and Link Cust Code.
        /// </summary>
        private const string TableRelationPattern = @"[;\s]+TableRelation=(""(?<RelatedTable>[^"";]+)""|(?<RelatedTable>[^"".;\s]+))([.](""(?<RelatedField>[^"";]+)""|(?<RelatedField>[^"";\s]+)))?( WHERE [(]((?<Fields>\s*(?<Base>[^=]+)=FIELD[(](?<Link>[^)]+)[)],|\s*([^=]+)=(CONST|FILTER)[(]([^)]+)[)],)*(?<Fields>\s*(?<Base>[^=]+)=FIELD[(](?<Link>[^)]+)[)]|\s*([^=]+)=(CONST|FILTER)[(]([^)]+)[)]))[)])?[^;\}]*[;\}]";
        /// <summary>
        /// Uses the same table, field and WHERE parts as the plain pattern, but on one branch's
        /// text. It first skips an optional parenthesised condition followed by whitespace, so
        /// (Type=CONST(Item)) Item gives RelatedTable Item.
        /// </summary>
        private const string ConditionalTableRelationPattern = @"[\s]*(\(.+?\)[\s]+)?(""(?<RelatedTable>[^"";]+)""|(?<RelatedTable>[^"".;\s]+))([.](""(?<RelatedField>[^"";]+)""|(?<RelatedField>[^"";\s]+)))?( WHERE [(]((?<Fields>\s*(?<Base>[^=]+)=FIELD[(](?<Link>[^)]+)[)],|\s*([^=]+)=(CONST|FILTER)[(]([^)]+)[)],)*(?<Fields>\s*(?<Base>[^=]+)=FIELD[(](?<Link>[^)]+)[)]|\s*([^=]+)=(CONST|FILTER)[(]([^)]+)[)]))[)])?.*";
        /// <summary>
        /// Filled by LoadObjectsFromFile or by Load, and written by Write.
        /// </summary>
        public NavTableDetailsDictionary TableDetailsDictionary { get; private set; }

        #region Regex

        private Regex ObjectFileRegex { get; set; }
        private Regex DrilldownFormRegex { get; set; }
        private Regex LookupFormRegex { get; set; }
        private Regex FieldRegex { get; set; }
        private Regex CalcFormulaRegex { get; set; }
        private Regex UsedFieldRegex { get; set; }
        private Regex ConditionalRegex { get; set; }
        private Regex TableRelationRegex { get; set; }
        private Regex ConditionalTableRelationRegex { get; set; }

        #endregion

        #region Object Methods

        public NavObjects() : this(new NavTableDetailsDictionary())
        {
        }

        /// <summary>
        /// The dictionary is required, and it is the one that every load in this instance adds to.
        /// </summary>
        public NavObjects(NavTableDetailsDictionary tableDetailsDictionary)
        {
            if (tableDetailsDictionary == null)
            {
                throw new ArgumentNullException(nameof(tableDetailsDictionary));
            }

            TableDetailsDictionary = tableDetailsDictionary;
            // Singleline is set only where a . wildcard must cross line breaks. The patterns
            // without it contain no . wildcard, so the option would not change them.
            ObjectFileRegex = new Regex(ObjectFilePattern, RegexOptions.Compiled | RegexOptions.Singleline);
            DrilldownFormRegex = new Regex(DrilldownFormPattern, RegexOptions.Compiled);
            LookupFormRegex = new Regex(LookupFormPattern, RegexOptions.Compiled);
            FieldRegex = new Regex(FieldPattern, RegexOptions.Compiled | RegexOptions.Singleline);
            CalcFormulaRegex = new Regex(CalcFormulaPattern, RegexOptions.Compiled);
            UsedFieldRegex = new Regex(UsedFieldPattern, RegexOptions.Compiled);
            ConditionalRegex = new Regex(ConditionalPattern, RegexOptions.Compiled | RegexOptions.Singleline);
            TableRelationRegex = new Regex(TableRelationPattern, RegexOptions.Compiled | RegexOptions.Singleline);
            ConditionalTableRelationRegex = new Regex(ConditionalTableRelationPattern, RegexOptions.Compiled | RegexOptions.Singleline);
        }

        /// <summary>
        /// Once the reader exists, the stream is closed in the finally block even when loading
        /// fails, so the caller gives up the stream. The using block disposes the reader.
        /// </summary>
        public static NavObjects Load(Stream stream)
        {
            using (XmlReader reader = CreateXmlReader(stream))
            {
                try
                {
                    return Load(reader);
                }
                finally
                {
                    stream.Close();
                }
            }
        }

        public static NavObjects Load(XmlReader reader)
        {
            // A new instance with an empty dictionary receives the loaded data.
            NavObjects result = new NavObjects();
            XmlDocument document = new XmlDocument();

            try
            {
                // Validation runs while the document loads. Malformed XML is rewrapped as
                // NavObjectsLoadException, and schema errors raise that exception from the
                // handler.
                document.Load(reader);
            }
            catch (XmlException ex)
            {
                throw new NavObjectsLoadException(ex.Message, ex);
            }

            // Documents with no version attribute hold the table details directly in the document element.
            if (!string.IsNullOrEmpty(XmlUtility.GetStringAttributeValue(document.DocumentElement.Attributes[XmlVersionAttribute])))
            {
                // Version 2 introduced a wrapping XML document element
                result.TableDetailsDictionary.LoadXml((XmlElement)document.DocumentElement.FirstChild);
            }
            else
            {
                // Documents without a version attribute hold the dictionary in the document
                // element itself.
                result.TableDetailsDictionary.LoadXml(document.DocumentElement);
            }

            return result;
        }

        public static XmlReader CreateXmlReader(Stream stream)
        {
            XmlReaderSettings settings = new XmlReaderSettings();

            // The schema bytes come from embedded resources and are read into the schema set
            // before both readers are disposed. A null namespace makes the set use the schema's
            // own target namespace.
            using (Stream baseStream = new MemoryStream(NavResources.ResourceManager.GetObject(SchemaName) as byte[]))
            using (XmlTextReader schemaReader = new XmlTextReader(baseStream))
            {
                settings.Schemas.Add(null, schemaReader);
            }

            settings.ValidationType = ValidationType.Schema;
            // The handler throws on the first validation error, so invalid input stops the load
            // instead of being skipped.
            settings.ValidationEventHandler += ValidationEventHandler;

            // The returned reader validates as it reads. The caller owns both the reader and the
            // stream.
            return XmlReader.Create(stream, settings);
        }

        private static void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            throw new NavObjectsLoadException(e.Message, e.Exception);
        }


        /// <summary>
        /// Throws InvalidNavObjectFileException when no table block matches at all; otherwise each
        /// matched table is parsed on its own.
        /// </summary>
        public void LoadObjectsFromFile(Stream stream, NavTableDictionary tables)
        {
            string objectData = ReadStream(stream);
            if (!ObjectFileRegex.IsMatch(objectData))
            {
                throw new InvalidNavObjectFileException("The object file could not be read.");
            }

            foreach (Match tableMatch in ObjectFileRegex.Matches(objectData))
            {
                int tableNumber;
                // \d+ guarantees digits, but a number too large for int fails TryParse, and that
                // table is skipped without a log entry.
                if (int.TryParse(tableMatch.Groups["TableNumber"].Value, out tableNumber))
                {
                    try
                    {
                        string tableName = tableMatch.Groups["TableName"].Value;
                        NavTableDetails tableDetails = new NavTableDetails(tableNumber, tableName);

                        string properties = tableMatch.Groups["Properties"].Value;

                        Match match = DrilldownFormRegex.Match(properties);
                        if (match.Success)
                        {
                            tableDetails.DrilldownFormId = match.Groups["DrilldownForm"].Value.Trim();
                        }

                        match = LookupFormRegex.Match(properties);
                        if (match.Success)
                        {
                            tableDetails.LookupFormId = match.Groups["LookupForm"].Value.Trim();
                        }

                        LoadFields(tableMatch, tableDetails, tables);

                        // The table is added only after its fields have been loaded.
                        TableDetailsDictionary.Add(tableDetails);
                    }
                    catch (BelroTiaException ex)
                    {
                        // Logging instead of rethrowing lets the remaining tables load. The
                        // failing table never reaches the dictionary because Add comes last.
                        JetLogger.Instance.Log(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the version 2 wrapper element around the dictionary. This is the versioned form
        /// that Load reads through the document element's first child.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteStartElement(XmlStartElement, XmlNamespace);
            writer.WriteAttributeString(XmlVersionAttribute, CurrentXmlSchemaVersion);

            TableDetailsDictionary.Write(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the stream to its end. Disposing the StreamReader also closes the stream.
        /// </summary>
        private string ReadStream(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        private void LoadFields(Match tableMatch, NavTableDetails tableDetails, NavTableDictionary tables)
        {
            // Only the FIELDS block is searched, so braces in the properties blocks are never
            // taken for fields.
            string filterFields = tableMatch.Groups["Fields"].Value;
            foreach (Match fieldMatch in FieldRegex.Matches(filterFields))
            {
                int fieldNumber;
                // As with table numbers, a field number that does not fit in an int causes that
                // field to be skipped.
                if (int.TryParse(fieldMatch.Groups["FieldNumber"].Value, out fieldNumber))
                {
                    string fieldName = fieldMatch.Groups["FieldName"].Value.Trim();
                    NavFieldDetails fieldDetails = new NavFieldDetails(fieldNumber, fieldName);

                    // Relations are read before the calc formula, and both search the whole field
                    // entry text. The field joins the table only after both steps.
                    LoadTableRelations(fieldMatch, tableDetails, fieldDetails, tables);

                    LoadCalcFormula(fieldMatch, fieldDetails);

                    tableDetails.Fields.Add(fieldDetails);                    
                }
            }
        }
        
        private void LoadCalcFormula(Match fieldMatch, NavFieldDetails fieldDetails)
        {
            // Searches the whole field entry. A field without CalcFormula= leaves both lists as
            // they were.
            Match match = CalcFormulaRegex.Match(fieldMatch.Value);
            if (match.Success)
            {
                string calcFormula = match.Groups["CalcFormula"].Value;
                // Splitting on line feeds stores a formula written over several lines as one entry
                // per line, and Trim also removes carriage returns.
                string[] lines = calcFormula.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < lines.Length; i++)
                {
                    fieldDetails.CalcFormula.Add(lines[i].Trim());
                }

                // Every FIELD reference found is passed to UsedFields.Add in the order it appears,
                // repeats included.
                foreach (Match fieldRefMatch in UsedFieldRegex.Matches(calcFormula))
                {
                    fieldDetails.UsedFields.Add(fieldRefMatch.Groups["UsedField"].Value);                    
                }
            }
        }

        private void LoadTableRelations(Match fieldMatch, NavTableDetails tableDetails, NavFieldDetails fieldDetails, NavTableDictionary tables)
        {
            // The conditional form is tried first because the plain pattern would also match
            // TableRelation=IF and read IF as the table name.
            Match match = ConditionalRegex.Match(fieldMatch.Value);
            if (match.Success)
            {
                // Each IF, ELSE IF and ELSE branch produces its own relation.
                foreach (Capture condition in match.Groups["Condition"].Captures)
                {
                    LoadTableRelation(ConditionalTableRelationRegex, condition.Value, tableDetails, fieldDetails, tables);
                }
            }
            else
            {
                // Without the conditional form, at most one relation is read, taken from the first
                // TableRelation= match in the entry.
                LoadTableRelation(TableRelationRegex, fieldMatch.Value, tableDetails, fieldDetails, tables);
            }
        }

        private void LoadTableRelation(Regex regex, string input, NavTableDetails tableDetails, NavFieldDetails fieldDetails, NavTableDictionary tables)
        {
            Match match = regex.Match(input);
            if (match.Success)
            {
                try
                {
                    string relatedTable = match.Groups["RelatedTable"].Value;
                    string relatedField = match.Groups["RelatedField"].Value;

                    // if the table is referencing the primary key of another table and is not specified default to the related table's primary key field
                    NavTableInfo tableInfo;
                    // When no field follows the table name, the first primary key field of the
                    // related table is used; for a Customer key starting with No., relatedField
                    // becomes No. If tables is null or the table is unknown, the field name stays
                    // empty.
                    if (string.IsNullOrEmpty(relatedField) && tables != null && tables.TryGetSchemaObject(relatedTable, out tableInfo))
                    {
                        relatedField = tableInfo.PrimaryKey.Fields[0].Name;
                    }

                    NavTableRelation tableRelation = new NavTableRelation(relatedTable);
                    // The first field relation always links this field to the related field, and
                    // the WHERE pairs follow it.
                    tableRelation.FieldRelations.Add(new NavFieldRelation(fieldDetails.Name, relatedField));

                    // Base and Link are captured together for each FIELD entry, so index i pairs
                    // Base i with Link i, for example Code with Cust Code.
                    for (int i = 0; i < match.Groups["Base"].Captures.Count; i++)
                    {
                        tableRelation.FieldRelations.Add(new NavFieldRelation(match.Groups["Base"].Captures[i].Value, match.Groups["Link"].Captures[i].Value));
                    }

                    // The same relation object is added to both the field and the table.
                    fieldDetails.TableRelations.Add(tableRelation);
                    tableDetails.TableRelations.Add(tableRelation);
                }
                catch (BelroTiaException ex)
                {
                    // Logs which table and field failed and then the exception itself, and parsing
                    // goes on with the rest of the file.
                    JetLogger.Instance.Log(() => "Unable to load table relation for table '" + tableDetails.Name + "' field '" + fieldDetails.Name + "'.");
                    JetLogger.Instance.Log(ex);
                }
            }
        }
        #endregion
    }
}
