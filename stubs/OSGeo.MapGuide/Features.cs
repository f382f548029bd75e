// Map server stand-in: the feature service. A feature source's data file is an SQLite database:
// one table a class, geometry as WKB, the schema kept as XML in the table MG_CLASS.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace OSGeo.MapGuide
{
    public class MgFeatureQueryOptions
    {
        internal string Filter;
        internal readonly List<string> Properties = new List<string>();

        public void SetFilter(string filter) { Filter = filter; }
        public void AddFeatureProperty(string name) { Properties.Add(name); }
    }

    public class MgFeatureAggregateOptions : MgFeatureQueryOptions
    {
        internal bool Distinct;
        internal readonly List<KeyValuePair<string, string>> Computed = new List<KeyValuePair<string, string>>();

        public void SelectDistinct(bool yes) { Distinct = yes; }
        public void AddComputedProperty(string alias, string expression) { Computed.Add(new KeyValuePair<string, string>(alias, expression)); }
    }

    public abstract class MgFeatureCommand { internal string ClassName; }

    public class MgInsertFeatures : MgFeatureCommand
    {
        internal readonly List<MgPropertyCollection> Rows = new List<MgPropertyCollection>();
        public MgInsertFeatures(string className, MgPropertyCollection values) { ClassName = className; Rows.Add(values); }
        public MgInsertFeatures(string className, MgBatchPropertyCollection values) { ClassName = className; Rows.AddRange(values); }
    }

    public class MgUpdateFeatures : MgFeatureCommand
    {
        internal readonly MgPropertyCollection Values;
        internal readonly string Filter;
        public MgUpdateFeatures(string className, MgPropertyCollection values, string filter) { ClassName = className; Values = values; Filter = filter; }
    }

    public class MgDeleteFeatures : MgFeatureCommand
    {
        internal readonly string Filter;
        public MgDeleteFeatures(string className, string filter) { ClassName = className; Filter = filter; }
    }

    public class MgFeatureCommandCollection : MgCollection<MgFeatureCommand>
    {
    }

    /// <summary>Rows read from feature data; values are .NET values of the property's type.</summary>
    public abstract class MgReader : IDisposable
    {
        internal readonly List<KeyValuePair<string, int>> Columns;
        private readonly List<Dictionary<string, object>> _rows;
        private int _index = -1;

        internal MgReader(List<KeyValuePair<string, int>> columns, List<Dictionary<string, object>> rows) { Columns = columns; _rows = rows; }

        public bool ReadNext() { return ++_index < _rows.Count; }

        public int GetPropertyType(string name)
        {
            foreach (var c in Columns) if (c.Key == name) return c.Value;
            throw new MgObjectNotFoundException("Property not found: " + name);
        }

        private object Value(string name)
        {
            GetPropertyType(name);
            if (_index < 0 || _index >= _rows.Count) throw new MgInvalidArgumentException("The reader has no current row.");
            object v;
            _rows[_index].TryGetValue(name, out v);
            if (v == null) throw new MgNullPropertyValueException("Property value is null: " + name);
            return v;
        }

        public bool IsNull(string name)
        {
            GetPropertyType(name);
            object v;
            return !_rows[_index].TryGetValue(name, out v) || v == null;
        }

        /// <summary>
        /// Each getter converts whatever value is stored with Convert, so reading an Int32 property
        /// with GetString succeeds in this stub, while MapGuide throws
        /// MgInvalidPropertyTypeException when the getter does not match the property's type.
        /// </summary>
        public bool GetBoolean(string name) { return Convert.ToBoolean(Value(name)); }
        public byte GetByte(string name) { return Convert.ToByte(Value(name)); }
        public short GetInt16(string name) { return Convert.ToInt16(Value(name)); }
        public int GetInt32(string name) { return Convert.ToInt32(Value(name)); }
        public long GetInt64(string name) { return Convert.ToInt64(Value(name)); }
        public float GetSingle(string name) { return Convert.ToSingle(Value(name)); }
        public double GetDouble(string name) { return Convert.ToDouble(Value(name)); }
        public string GetString(string name) { return Convert.ToString(Value(name), CultureInfo.InvariantCulture); }
        public MgDateTime GetDateTime(string name) { return new MgDateTime((DateTime)Value(name)); }
        public MgByteReader GetGeometry(string name) { return new MgByteReader((byte[])Value(name), MgMimeType.Agf); }

        /// <summary>
        /// Close and Dispose do nothing in this stub, where all rows are already in memory; in
        /// MapGuide, Close releases the reader's resources on the server.
        /// </summary>
        public void Close() { }
        public void Dispose() { }
    }

    public class MgNullPropertyValueException : MgException { public MgNullPropertyValueException(string m) : base(m) { } }

    public class MgDataReader : MgReader
    {
        internal MgDataReader(List<KeyValuePair<string, int>> columns, List<Dictionary<string, object>> rows) : base(columns, rows) { }
    }

    public class MgFeatureReader : MgReader
    {
        private readonly MgClassDefinition _class;

        internal MgFeatureReader(MgClassDefinition classDefinition, List<KeyValuePair<string, int>> columns, List<Dictionary<string, object>> rows)
            : base(columns, rows) { _class = classDefinition; }

        public MgClassDefinition GetClassDefinition() { return _class; }

        /// <summary>The reader's class as an XML Schema document.</summary>
        public MgByteReader ToXml()
        {
            var schemas = new MgFeatureSchemaCollection();
            var schema = new MgFeatureSchema(_class.SchemaName, "");
            schema.GetClasses().Add(_class);
            schemas.Add(schema);
            return new MgByteReader(FeatureStore.SchemaXml(schemas), MgMimeType.Xml);
        }
    }

    public class MgFeatureService : MgService
    {
        internal MgFeatureService(string sessionId) : base(sessionId) { }

        /// <summary>
        /// The stub writes the data file as an SQLite database with an .sdf extension, unlike
        /// MapGuide, which creates an SDF file through its FDO provider.
        /// </summary>
        public void CreateFeatureSource(MgResourceIdentifier resource, MgCreateSdfParams parameters)
        {
            string file = resource.Name + ".sdf";
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><FeatureSource><Provider>OSGeo.SDF</Provider>"
                + "<Parameter><Name>File</Name><Value>%MG_DATA_FILE_PATH%" + System.Security.SecurityElement.Escape(file) + "</Value></Parameter></FeatureSource>";
            new MgResourceService(SessionId).SetResource(resource, new MgByteReader(xml, MgMimeType.Xml), null);
            Directory.CreateDirectory(resource.DataFolder);
            string path = Path.Combine(resource.DataFolder, file);
            if (File.Exists(path)) File.Delete(path);
            FeatureStore.Create(path, parameters);
        }

        public MgFeatureReader SelectFeatures(MgResourceIdentifier resource, string className, MgFeatureQueryOptions options)
        {
            using (var store = FeatureStore.Open(resource)) return store.Select(className, options);
        }

        public MgDataReader SelectAggregate(MgResourceIdentifier resource, string className, MgFeatureAggregateOptions options)
        {
            using (var store = FeatureStore.Open(resource)) return store.Aggregate(className, options);
        }

        /// <summary>
        /// useTransaction is ignored: the stub always runs every command in one SQLite transaction
        /// and rolls it back on an SQLite error, whereas MapGuide uses a transaction only when the
        /// flag is true.
        /// </summary>
        public MgPropertyCollection UpdateFeatures(MgResourceIdentifier resource, MgFeatureCommandCollection commands, bool useTransaction)
        {
            using (var store = FeatureStore.Open(resource)) return store.Update(commands);
        }

        public MgClassDefinition GetClassDefinition(MgResourceIdentifier resource, string schemaName, string className)
        {
            using (var store = FeatureStore.Open(resource)) return store.Class(string.IsNullOrEmpty(schemaName) ? className : schemaName + ":" + className);
        }

        public MgStringCollection GetClasses(MgResourceIdentifier resource, string schemaName)
        {
            var result = new MgStringCollection();
            using (var store = FeatureStore.Open(resource))
                foreach (var c in store.Classes().Where(c => string.IsNullOrEmpty(schemaName) || c.SchemaName == schemaName))
                    result.Add(c.QualifiedName);
            return result;
        }

        public MgFeatureSchemaCollection DescribeSchema(MgResourceIdentifier resource, string schemaName)
        {
            var result = new MgFeatureSchemaCollection();
            using (var store = FeatureStore.Open(resource))
                foreach (var group in store.Classes().Where(c => string.IsNullOrEmpty(schemaName) || c.SchemaName == schemaName).GroupBy(c => c.SchemaName))
                {
                    var schema = new MgFeatureSchema(group.Key, "");
                    foreach (var c in group) schema.GetClasses().Add(c);
                    result.Add(schema);
                }
            return result;
        }

        public string SchemaToXml(MgFeatureSchemaCollection schemas) { return FeatureStore.SchemaXml(schemas); }
    }

    internal class FeatureStore : IDisposable
    {
        private readonly SQLiteConnection _connection;

        private FeatureStore(string file)
        {
            _connection = new SQLiteConnection("Data Source=" + file + ";Version=3;Pooling=False;");
            _connection.Open();
        }

        public void Dispose() { _connection.Dispose(); }

        internal static void Create(string file, MgCreateSdfParams parameters)
        {
            SQLiteConnection.CreateFile(file);
            using (var store = new FeatureStore(file))
            {
                store.Execute("CREATE TABLE MG_CLASS (Name TEXT PRIMARY KEY, Definition TEXT)");
                store.Execute("CREATE TABLE MG_SPATIAL_CONTEXT (Name TEXT, Wkt TEXT)");
                store.Execute("INSERT INTO MG_SPATIAL_CONTEXT (Name, Wkt) VALUES (@p0, @p1)", parameters.SpatialContextName, parameters.CoordinateSystemWkt);
                var schema = parameters.FeatureSchema;
                foreach (var c in schema.GetClasses())
                {
                    c.SchemaName = schema.Name ?? "";
                    var columns = c.GetProperties().Select(p => Quote(p.Name) + " " + ColumnType(c, p)).ToList();
                    store.Execute("CREATE TABLE " + Quote(c.Name) + " (" + string.Join(", ", columns) + ")");
                    store.Execute("INSERT INTO MG_CLASS (Name, Definition) VALUES (@p0, @p1)", c.QualifiedName, c.ToXml().ToString());
                }
            }
        }

        private static string ColumnType(MgClassDefinition c, MgPropertyDefinition p)
        {
            var d = p as MgDataPropertyDefinition;
            if (d == null) return "BLOB";
            if (c.GetIdentityProperties().Count == 1 && c.IsIdentity(p.Name) && d.AutoGeneration) return "INTEGER PRIMARY KEY AUTOINCREMENT";
            switch (d.DataType)
            {
                case MgPropertyType.String: case MgPropertyType.Clob: case MgPropertyType.DateTime: return "TEXT";
                case MgPropertyType.Single: case MgPropertyType.Double: return "REAL";
                case MgPropertyType.Blob: return "BLOB";
                default: return "INTEGER";
            }
        }

        internal static FeatureStore Open(MgResourceIdentifier resource)
        {
            var content = new XmlDocument();
            content.LoadXml(new MgResourceService(null).GetResourceContent(resource).ToString());
            XmlNode file = null;
            foreach (XmlNode parameter in content.GetElementsByTagName("Parameter"))
                if (parameter["Name"] != null && parameter["Name"].InnerText == "File") file = parameter["Value"];
            if (file == null) throw new MgInvalidArgumentException("The feature source has no data file: " + resource);
            string path = file.InnerText.Replace("%MG_DATA_FILE_PATH%", resource.DataFolder + "/");
            path = Server.LocalPath(path);
            if (!File.Exists(path)) throw new MgResourceNotFoundException("Feature source data was not found: " + resource);
            return new FeatureStore(path);
        }

        internal static string Quote(string name) { return "\"" + name.Replace("\"", "\"\"") + "\""; }

        private void Execute(string sql, params object[] values)
        {
            using (var command = Command(sql, values)) command.ExecuteNonQuery();
        }

        private SQLiteCommand Command(string sql, IList<object> values)
        {
            var command = _connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Count; i++) command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command;
        }

        internal List<MgClassDefinition> Classes()
        {
            var result = new List<MgClassDefinition>();
            using (var command = Command("SELECT Name, Definition FROM MG_CLASS", new object[0]))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                {
                    string qualified = reader.GetString(0);
                    int colon = qualified.IndexOf(':');
                    result.Add(MgClassDefinition.FromXml(XElement.Parse(reader.GetString(1)), colon < 0 ? "" : qualified.Substring(0, colon)));
                }
            return result;
        }

        internal MgClassDefinition Class(string className)
        {
            string name = className.Contains(":") ? className.Substring(className.IndexOf(':') + 1) : className;
            var found = Classes().FirstOrDefault(c => c.QualifiedName == className || c.Name == name);
            if (found == null) throw new MgObjectNotFoundException("Class not found: " + className);
            return found;
        }

        /// <summary>The filter as an SQLite WHERE clause: only what SQLite lacks is rewritten ("X NULL").</summary>
        internal static string Where(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter)) return "";
            string sql = Regex.Replace(filter, @"(?<!\bIS\s+)(?<!\bIS\s+NOT\s+)(""[^""]+""|\b[A-Za-z_][A-Za-z0-9_]*)\s+NULL\b",
                m => Regex.IsMatch(m.Groups[1].Value, "^(IS|NOT|AND|OR)$", RegexOptions.IgnoreCase) ? m.Value : m.Groups[1].Value + " IS NULL",
                RegexOptions.IgnoreCase);
            return " WHERE " + sql;
        }

        private object FromColumn(object value, int type)
        {
            if (value == null || value is DBNull) return null;
            switch (type)
            {
                case MgPropertyType.Boolean: return Convert.ToInt64(value) != 0;
                case MgPropertyType.Byte: return Convert.ToByte(value);
                case MgPropertyType.Int16: return Convert.ToInt16(value);
                case MgPropertyType.Int32: return Convert.ToInt32(value);
                case MgPropertyType.Int64: return Convert.ToInt64(value);
                case MgPropertyType.Single: return Convert.ToSingle(value);
                case MgPropertyType.Double: return Convert.ToDouble(value);
                case MgPropertyType.DateTime: return DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                case MgPropertyType.String: case MgPropertyType.Clob: return Convert.ToString(value, CultureInfo.InvariantCulture);
                default: return value;
            }
        }

        private static object ToColumn(object value)
        {
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (value is bool) return (bool)value ? 1 : 0;
            return value;
        }

        internal MgFeatureReader Select(string className, MgFeatureQueryOptions options)
        {
            var cls = Class(className);
            var columns = cls.GetProperties()
                .Where(p => options == null || options.Properties.Count == 0 || options.Properties.Contains(p.Name))
                .Select(p => new KeyValuePair<string, int>(p.Name, cls.TypeOf(p.Name))).ToList();
            var rows = new List<Dictionary<string, object>>();
            // The filter reaches SQLite through Where, so FDO spatial conditions such as INSIDE or
            // ENVELOPEINTERSECTS, which MapGuide evaluates, end here as an SQLite error rethrown
            // as MgFdoException.
            string sql = "SELECT * FROM " + Quote(cls.Name) + Where(options == null ? null : options.Filter);
            try
            {
                using (var command = Command(sql, new object[0]))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object>();
                        foreach (var p in cls.GetProperties()) row[p.Name] = FromColumn(reader[p.Name], cls.TypeOf(p.Name));
                        rows.Add(row);
                    }
            }
            catch (SQLiteException e) { throw new MgFdoException("Invalid filter or query: " + e.Message, e); }
            return new MgFeatureReader(cls, columns, rows);
        }

        internal MgDataReader Aggregate(string className, MgFeatureAggregateOptions options)
        {
            var cls = Class(className);
            var select = new List<string>();
            var columns = new List<KeyValuePair<string, int>>();
            foreach (string p in options.Properties)
            {
                select.Add(Quote(p));
                columns.Add(new KeyValuePair<string, int>(p, cls.TypeOf(p)));
            }
            foreach (var c in options.Computed)
            {
                select.Add(c.Value + " AS " + Quote(c.Key));
                var used = Regex.Match(c.Value, @"\(\s*""?([A-Za-z_][A-Za-z0-9_]*)""?\s*\)");
                int type = used.Success && cls.GetProperties().Contains(used.Groups[1].Value) ? cls.TypeOf(used.Groups[1].Value) : MgPropertyType.Double;
                columns.Add(new KeyValuePair<string, int>(c.Key, type));
            }
            string sql = "SELECT " + (options.Distinct ? "DISTINCT " : "") + string.Join(", ", select) + " FROM " + Quote(cls.Name) + Where(options.Filter);
            var rows = new List<Dictionary<string, object>>();
            try
            {
                using (var command = Command(sql, new object[0]))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object>();
                        foreach (var c in columns) row[c.Key] = FromColumn(reader[c.Key], c.Value);
                        rows.Add(row);
                    }
            }
            catch (SQLiteException e) { throw new MgFdoException("Invalid filter or query: " + e.Message, e); }
            return new MgDataReader(columns, rows);
        }

        internal MgPropertyCollection Update(MgFeatureCommandCollection commands)
        {
            var results = new MgPropertyCollection();
            using (var transaction = _connection.BeginTransaction())
            {
                try
                {
                    foreach (var command in commands)
                    {
                        var cls = Class(command.ClassName);
                        if (command is MgInsertFeatures) results.Add(new MgFeatureProperty(cls.Name, Insert(cls, ((MgInsertFeatures)command).Rows)));
                        else if (command is MgUpdateFeatures)
                        {
                            var update = (MgUpdateFeatures)command;
                            var values = update.Values.Where(v => cls.GetProperties().Contains(v.Name)).ToList();
                            if (values.Count == 0) { results.Add(new MgInt32Property(cls.Name, 0)); continue; }
                            string sql = "UPDATE " + Quote(cls.Name) + " SET " + string.Join(", ", values.Select((v, i) => Quote(v.Name) + " = @p" + i)) + Where(update.Filter);
                            using (var cmd = Command(sql, values.Select(v => ToColumn(v.Raw)).ToList()))
                                results.Add(new MgInt32Property(cls.Name, cmd.ExecuteNonQuery()));
                        }
                        else
                        {
                            using (var cmd = Command("DELETE FROM " + Quote(cls.Name) + Where(((MgDeleteFeatures)command).Filter), new object[0]))
                                results.Add(new MgInt32Property(cls.Name, cmd.ExecuteNonQuery()));
                        }
                    }
                    transaction.Commit();
                }
                catch (SQLiteException e)
                {
                    transaction.Rollback();
                    throw new MgFdoException("Feature command failed: " + e.Message, e);
                }
            }
            return results;
        }

        private MgFeatureReader Insert(MgClassDefinition cls, List<MgPropertyCollection> rows)
        {
            var identity = cls.Identity;
            var inserted = new List<Dictionary<string, object>>();
            foreach (var row in rows)
            {
                var values = row.Where(v => cls.GetProperties().Contains(v.Name) && !(identity != null && v.Name == identity.Name && identity.AutoGeneration)).ToList();
                string sql = values.Count == 0
                    ? "INSERT INTO " + Quote(cls.Name) + " DEFAULT VALUES"
                    : "INSERT INTO " + Quote(cls.Name) + " (" + string.Join(", ", values.Select(v => Quote(v.Name))) + ") VALUES ("
                      + string.Join(", ", values.Select((v, i) => "@p" + i)) + ")";
                using (var cmd = Command(sql, values.Select(v => ToColumn(v.Raw)).ToList())) cmd.ExecuteNonQuery();
                if (identity != null)
                {
                    var key = new Dictionary<string, object>();
                    if (identity.AutoGeneration) key[identity.Name] = FromColumn(_connection.LastInsertRowId, identity.DataType);
                    else key[identity.Name] = FromColumn(ToColumn(row.GetItem(identity.Name).Raw), identity.DataType);
                    inserted.Add(key);
                }
            }
            var columns = identity == null ? new List<KeyValuePair<string, int>>()
                : new List<KeyValuePair<string, int>> { new KeyValuePair<string, int>(identity.Name, identity.DataType) };
            return new MgFeatureReader(cls, columns, inserted);
        }

        private static readonly Dictionary<int, string> XsdTypes = new Dictionary<int, string>
        {
            { MgPropertyType.Boolean, "xs:boolean" }, { MgPropertyType.Byte, "xs:unsignedByte" }, { MgPropertyType.DateTime, "xs:dateTime" },
            { MgPropertyType.Single, "xs:float" }, { MgPropertyType.Double, "xs:double" }, { MgPropertyType.Int16, "xs:short" },
            { MgPropertyType.Int32, "xs:int" }, { MgPropertyType.Int64, "xs:long" }, { MgPropertyType.String, "xs:string" },
            { MgPropertyType.Blob, "xs:base64Binary" }, { MgPropertyType.Clob, "xs:string" }
        };

        /// <summary>Feature schemas as an XML Schema document: a complexType and element a class, an xs:key of its identity properties.</summary>
        internal static string SchemaXml(MgFeatureSchemaCollection schemas)
        {
            XNamespace xs = "http://www.w3.org/2001/XMLSchema";
            var root = new XElement("schemas");
            foreach (var schema in schemas)
            {
                var s = new XElement(xs + "schema", new XAttribute(XNamespace.Xmlns + "xs", xs.NamespaceName),
                    new XAttribute("targetNamespace", "http://fdo.osgeo.org/schemas/feature/" + schema.Name),
                    new XAttribute(XNamespace.Xmlns + "fdo", "http://fdo.osgeo.org/schemas"),
                    new XAttribute(XNamespace.Xmlns + "gml", "http://www.opengis.net/gml"),
                    new XAttribute("elementFormDefault", "qualified"));
                foreach (var c in schema.GetClasses())
                {
                    var element = new XElement(xs + "element", new XAttribute("name", c.Name), new XAttribute("type", c.Name + "Type"));
                    if (c.GetIdentityProperties().Count > 0)
                        element.Add(new XElement(xs + "key", new XAttribute("name", c.Name + "Key"),
                            new XElement(xs + "selector", new XAttribute("xpath", ".//" + c.Name)),
                            c.GetIdentityProperties().Select(p => new XElement(xs + "field", new XAttribute("xpath", p.Name)))));
                    s.Add(element);
                    var sequence = new XElement(xs + "sequence");
                    foreach (var p in c.GetProperties())
                    {
                        var d = p as MgDataPropertyDefinition;
                        var e = new XElement(xs + "element", new XAttribute("name", p.Name));
                        if (d == null) e.Add(new XAttribute("type", "gml:AbstractGeometryType"));
                        else
                        {
                            if (d.Nullable) e.Add(new XAttribute("minOccurs", "0"));
                            string type;
                            XsdTypes.TryGetValue(d.DataType, out type);
                            var restriction = new XElement(xs + "restriction", new XAttribute("base", type ?? "xs:string"));
                            if (d.DataType == MgPropertyType.String && d.Length > 0) restriction.Add(new XElement(xs + "maxLength", new XAttribute("value", d.Length)));
                            e.Add(new XElement(xs + "simpleType", restriction));
                        }
                        sequence.Add(e);
                    }
                    s.Add(new XElement(xs + "complexType", new XAttribute("name", c.Name + "Type"),
                        new XElement(xs + "complexContent", new XElement(xs + "extension", new XAttribute("base", "gml:AbstractFeatureType"), sequence))));
                }
                root.Add(s);
            }
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + (schemas.Count == 1 ? root.Elements().First().ToString() : root.ToString());
        }
    }
}
