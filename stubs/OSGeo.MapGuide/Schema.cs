// Map server stand-in: feature schemas, class and property definitions, property values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace OSGeo.MapGuide
{
    public class MgPropertyType
    {
        public const int Null = 0;
        public const int Boolean = 1;
        public const int Byte = 2;
        public const int DateTime = 3;
        public const int Single = 4;
        public const int Double = 5;
        public const int Int16 = 6;
        public const int Int32 = 7;
        public const int Int64 = 8;
        public const int String = 9;
        public const int Blob = 10;
        public const int Clob = 11;
        public const int Feature = 12;
        public const int Geometry = 13;
        public const int Raster = 14;
    }

    /// <summary>
    /// Only the data and geometric kinds are defined here. The real API also defines object,
    /// association and raster property kinds.
    /// </summary>
    public class MgFeaturePropertyType
    {
        public const int DataProperty = 100;
        public const int GeometricProperty = 102;
    }

    public class MgFeatureGeometricType
    {
        public const int Point = 1;
        public const int Curve = 2;
        public const int Surface = 4;
        public const int Solid = 8;
    }

    public abstract class MgPropertyDefinition
    {
        private string _name;
        internal MgClassDefinition Owner;

        protected MgPropertyDefinition(string name) { _name = name; }

        public string Name { get { return _name; } set { _name = value; } }
        public string GetName() { return _name; }
        public void SetName(string name) { _name = name; }
        public string Description { get; set; }
        public void SetDescription(string description) { Description = description; }
        public abstract int PropertyType { get; }
        public int GetPropertyType() { return PropertyType; }

        /// <summary>schema:class.property</summary>
        public string QualifiedName
        {
            get { return Owner == null ? _name : Owner.QualifiedName + "." + _name; }
        }
    }

    public class MgDataPropertyDefinition : MgPropertyDefinition
    {
        public MgDataPropertyDefinition(string name) : base(name) { Nullable = true; DataType = MgPropertyType.String; }

        public override int PropertyType { get { return MgFeaturePropertyType.DataProperty; } }
        public int DataType { get; set; }
        public void SetDataType(int dataType) { DataType = dataType; }
        public int Length { get; set; }
        public void SetLength(int length) { Length = length; }
        public bool Nullable { get; set; }
        public void SetNullable(bool nullable) { Nullable = nullable; }
        public bool ReadOnly { get; set; }
        public void SetReadOnly(bool readOnly) { ReadOnly = readOnly; }
        internal bool AutoGeneration { get; set; }
        public void SetAutoGeneration(bool autoGeneration) { AutoGeneration = autoGeneration; }
    }

    public class MgGeometricPropertyDefinition : MgPropertyDefinition
    {
        public MgGeometricPropertyDefinition(string name) : base(name) { }

        public override int PropertyType { get { return MgFeaturePropertyType.GeometricProperty; } }
        public int GeometryTypes { get; set; }
        public void SetGeometryTypes(int types) { GeometryTypes = types; }
        public bool HasElevation { get; set; }
        public void SetHasElevation(bool value) { HasElevation = value; }
        public bool HasMeasure { get; set; }
        public void SetHasMeasure(bool value) { HasMeasure = value; }
        public bool ReadOnly { get; set; }
        public void SetReadOnly(bool readOnly) { ReadOnly = readOnly; }
        public string SpatialContextAssociation { get; set; }
        public void SetSpatialContextAssociation(string name) { SpatialContextAssociation = name; }
    }

    public class MgPropertyDefinitionCollection : MgCollection<MgPropertyDefinition>
    {
        private readonly MgClassDefinition _owner;

        internal MgPropertyDefinitionCollection(MgClassDefinition owner) { _owner = owner; }


        public MgPropertyDefinition GetItem(string name)
        {
            var item = Items.FirstOrDefault(p => p.Name == name);
            if (item == null) throw new MgObjectNotFoundException("Property not found: " + name);
            return item;
        }

        public override void Add(MgPropertyDefinition value)
        {
            if (Contains(value.Name)) throw new MgDuplicateObjectException("Duplicate property: " + value.Name);
            if (value.Owner == null) value.Owner = _owner;
            Items.Add(value);
        }

        public bool Contains(string name) { return Items.Any(p => p.Name == name); }
        public int IndexOf(string name) { return Items.FindIndex(p => p.Name == name); }
        public bool Remove(MgPropertyDefinition value) { return Items.Remove(value); }
    }

    public class MgClassDefinition
    {
        private readonly MgPropertyDefinitionCollection _properties;
        private readonly MgPropertyDefinitionCollection _identity;
        internal string SchemaName = "";

        public MgClassDefinition()
        {
            _properties = new MgPropertyDefinitionCollection(this);
            _identity = new MgPropertyDefinitionCollection(this);
        }

        public string Name { get; set; }
        public string GetName() { return Name; }
        public void SetName(string name) { Name = name; }
        public string Description { get; set; }
        public void SetDescription(string description) { Description = description; }
        public string DefaultGeometryPropertyName { get; set; }
        public string GetDefaultGeometryPropertyName() { return DefaultGeometryPropertyName; }
        public void SetDefaultGeometryPropertyName(string name) { DefaultGeometryPropertyName = name; }
        public MgPropertyDefinitionCollection GetProperties() { return _properties; }
        public MgPropertyDefinitionCollection GetIdentityProperties() { return _identity; }
        internal string QualifiedName { get { return SchemaName.Length == 0 ? Name : SchemaName + ":" + Name; } }

        internal MgDataPropertyDefinition Identity
        {
            get { return _identity.Count > 0 ? (MgDataPropertyDefinition)_identity[0] : null; }
        }

        internal bool IsIdentity(string name) { return _identity.Contains(name); }

        internal int TypeOf(string name)
        {
            var property = _properties.FirstOrDefault(p => p.Name == name);
            if (property == null) throw new MgObjectNotFoundException("Property not found: " + name);
            var data = property as MgDataPropertyDefinition;
            return data != null ? data.DataType : MgPropertyType.Geometry;
        }

        internal XElement ToXml()
        {
            return new XElement("Class",
                new XAttribute("Name", Name ?? ""),
                new XAttribute("Description", Description ?? ""),
                new XAttribute("DefaultGeometry", DefaultGeometryPropertyName ?? ""),
                _properties.Select(p =>
                {
                    var e = new XElement("Property", new XAttribute("Name", p.Name), new XAttribute("Description", p.Description ?? ""),
                        new XAttribute("Identity", IsIdentity(p.Name)));
                    var d = p as MgDataPropertyDefinition;
                    if (d != null)
                        e.Add(new XAttribute("DataType", d.DataType), new XAttribute("Length", d.Length), new XAttribute("Nullable", d.Nullable),
                            new XAttribute("ReadOnly", d.ReadOnly), new XAttribute("AutoGeneration", d.AutoGeneration));
                    var g = p as MgGeometricPropertyDefinition;
                    if (g != null)
                        e.Add(new XAttribute("GeometryTypes", g.GeometryTypes), new XAttribute("SpatialContext", g.SpatialContextAssociation ?? ""),
                            new XAttribute("ReadOnly", g.ReadOnly));
                    return e;
                }));
        }

        internal static MgClassDefinition FromXml(XElement e, string schemaName)
        {
            var c = new MgClassDefinition
            {
                Name = (string)e.Attribute("Name"),
                Description = (string)e.Attribute("Description"),
                DefaultGeometryPropertyName = (string)e.Attribute("DefaultGeometry"),
                SchemaName = schemaName
            };
            foreach (var p in e.Elements("Property"))
            {
                MgPropertyDefinition def;
                if (p.Attribute("DataType") != null)
                    def = new MgDataPropertyDefinition((string)p.Attribute("Name"))
                    {
                        DataType = (int)p.Attribute("DataType"),
                        Length = (int)p.Attribute("Length"),
                        Nullable = (bool)p.Attribute("Nullable"),
                        ReadOnly = (bool)p.Attribute("ReadOnly"),
                        AutoGeneration = (bool)p.Attribute("AutoGeneration")
                    };
                else
                    def = new MgGeometricPropertyDefinition((string)p.Attribute("Name"))
                    {
                        GeometryTypes = (int)p.Attribute("GeometryTypes"),
                        SpatialContextAssociation = (string)p.Attribute("SpatialContext"),
                        ReadOnly = (bool)p.Attribute("ReadOnly")
                    };
                def.Description = (string)p.Attribute("Description");
                c.GetProperties().Add(def);
                if ((bool)p.Attribute("Identity")) c.GetIdentityProperties().Add(def);
            }
            return c;
        }
    }

    public class MgClassDefinitionCollection : MgCollection<MgClassDefinition>
    {
    }

    public class MgFeatureSchema
    {
        private readonly MgClassDefinitionCollection _classes = new MgClassDefinitionCollection();

        public MgFeatureSchema() { }
        public MgFeatureSchema(string name, string description) { Name = name; Description = description; }

        public string Name { get; set; }
        public string GetName() { return Name; }
        public void SetName(string name) { Name = name; }
        public string Description { get; set; }
        public void SetDescription(string description) { Description = description; }
        public MgClassDefinitionCollection GetClasses() { return _classes; }
    }

    public class MgFeatureSchemaCollection : MgCollection<MgFeatureSchema>
    {
    }

    public class MgCreateSdfParams
    {
        public MgCreateSdfParams(string spatialContextName, string srsWkt, MgFeatureSchema featureSchema)
        {
            SpatialContextName = spatialContextName;
            CoordinateSystemWkt = srsWkt;
            FeatureSchema = featureSchema;
        }

        internal string SpatialContextName { get; set; }
        internal string CoordinateSystemWkt { get; set; }
        internal MgFeatureSchema FeatureSchema { get; set; }
    }

    /// <summary>A date and time as the feature data holds it.</summary>
    public class MgDateTime
    {
        public MgDateTime() : this(System.DateTime.Now) { }
        /// <summary>
        /// Only whole seconds are kept. The real MgDateTime also carries microseconds, which this
        /// stub drops when converting to and from DateTime.
        /// </summary>
        internal MgDateTime(DateTime value)
        {
            Year = (short)value.Year; Month = (short)value.Month; Day = (short)value.Day;
            Hour = (short)value.Hour; Minute = (short)value.Minute; Second = (short)value.Second;
        }

        public short Year { get; set; }
        public short Month { get; set; }
        public short Day { get; set; }
        public short Hour { get; set; }
        public short Minute { get; set; }
        public short Second { get; set; }
        internal DateTime ToDateTime() { return new DateTime(Year, Month, Day, Hour, Minute, Second); }
        public override string ToString() { return ToDateTime().ToString("yyyy-MM-dd HH:mm:ss"); }
    }

    public abstract class MgProperty
    {
        private string _name;
        protected MgProperty(string name) { _name = name; }
        public string Name { get { return _name; } set { _name = value; } }
        public string GetName() { return _name; }
        public void SetName(string name) { _name = name; }
        internal abstract int Type { get; }
        public int GetPropertyType() { return Type; }
        internal abstract object Raw { get; }
    }

    /// <summary>
    /// This stub has no IsNull or SetNull. A missing value can only be a null reference, and only
    /// for reference-typed values such as strings, dates and geometry. The real MgNullableProperty
    /// tracks null separately for every type.
    /// </summary>
    public abstract class MgNullableProperty : MgProperty
    {
        protected MgNullableProperty(string name) : base(name) { }
        internal override object Raw { get { return Value; } }
        internal abstract object Value { get; }
    }

    /// <summary>A property value of one type.</summary>
    public abstract class MgValueProperty<T> : MgNullableProperty
    {
        private T _v;
        private readonly int _type;
        protected MgValueProperty(string name, T value, int type) : base(name) { _v = value; _type = type; }
        public T GetValue() { return _v; }
        internal override int Type { get { return _type; } }
        internal override object Value { get { return _v; } }
    }

    public class MgBooleanProperty : MgValueProperty<bool> { public MgBooleanProperty(string name, bool value) : base(name, value, MgPropertyType.Boolean) { } }
    public class MgByteProperty : MgValueProperty<byte> { public MgByteProperty(string name, byte value) : base(name, value, MgPropertyType.Byte) { } }
    public class MgInt16Property : MgValueProperty<short> { public MgInt16Property(string name, short value) : base(name, value, MgPropertyType.Int16) { } }
    public class MgInt32Property : MgValueProperty<int> { public MgInt32Property(string name, int value) : base(name, value, MgPropertyType.Int32) { } }
    public class MgInt64Property : MgValueProperty<long> { public MgInt64Property(string name, long value) : base(name, value, MgPropertyType.Int64) { } }
    public class MgSingleProperty : MgValueProperty<float> { public MgSingleProperty(string name, float value) : base(name, value, MgPropertyType.Single) { } }
    public class MgDoubleProperty : MgValueProperty<double> { public MgDoubleProperty(string name, double value) : base(name, value, MgPropertyType.Double) { } }
    public class MgStringProperty : MgValueProperty<string> { public MgStringProperty(string name, string value) : base(name, value, MgPropertyType.String) { } }

    public class MgDateTimeProperty : MgValueProperty<MgDateTime>
    {
        public MgDateTimeProperty(string name, MgDateTime value) : base(name, value, MgPropertyType.DateTime) { }
        internal override object Value { get { return GetValue() == null ? (object)null : GetValue().ToDateTime(); } }
    }

    public class MgGeometryProperty : MgValueProperty<MgByteReader>
    {
        public MgGeometryProperty(string name, MgByteReader value) : base(name, value, MgPropertyType.Geometry) { }
        internal override object Value { get { return GetValue() == null ? null : GetValue().Bytes; } }
    }

    public class MgFeatureProperty : MgProperty
    {
        private readonly MgFeatureReader _v;
        public MgFeatureProperty(string name, MgFeatureReader value) : base(name) { _v = value; }
        public MgFeatureReader GetValue() { return _v; }
        internal override int Type { get { return MgPropertyType.Feature; } }
        internal override object Raw { get { return _v; } }
    }

    public class MgPropertyCollection : MgCollection<MgProperty>
    {

        public MgProperty GetItem(string name)
        {
            var item = Items.FirstOrDefault(p => p.Name == name);
            if (item == null) throw new MgObjectNotFoundException("Property not found: " + name);
            return item;
        }

        public bool Contains(string name) { return Items.Any(p => p.Name == name); }
        public void Clear() { Items.Clear(); }
    }

    public class MgBatchPropertyCollection : MgCollection<MgPropertyCollection>
    {
    }
}
