// Map server stand-in: a session's runtime map, its layers and groups, and the saved selection.
// The viewer is not rebuilt: MgMap.Open creates the session's runtime map from the Library map
// definition of that name the first time it is opened.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace OSGeo.MapGuide
{
    /// <summary>What layers and layer groups of a map share: name, legend entry, visibility and group.</summary>
    public abstract class MgLayerItem
    {
        internal string ObjectId = Guid.NewGuid().ToString();
        internal MgLayerGroup Group;
        internal string GroupName;

        public string Name { get; set; }
        public string GetName() { return Name; }
        public void SetName(string name) { Name = name; }
        public string GetObjectId() { return ObjectId; }
        public string LegendLabel { get; set; }
        public string GetLegendLabel() { return LegendLabel; }
        public void SetLegendLabel(string label) { LegendLabel = label; }
        public bool Visible { get; set; }
        public bool GetVisible() { return Visible; }
        public void SetVisible(bool visible) { Visible = visible; }
        /// <summary>
        /// Only the item's own flag and its groups' flags count here, whereas MapGuide's IsVisible
        /// for a layer also checks its scale ranges against the map's current view scale.
        /// </summary>
        public bool IsVisible() { return Visible && (Group == null || Group.IsVisible()); }
        public bool DisplayInLegend { get; set; }
        public void SetDisplayInLegend(bool display) { DisplayInLegend = display; }
        public MgLayerGroup GetGroup() { return Group; }
        public void SetGroup(MgLayerGroup group) { Group = group; }
    }

    public class MgLayerGroup : MgLayerItem
    {
        public MgLayerGroup(string name) { Name = name; Visible = true; DisplayInLegend = true; LegendLabel = ""; }

        public bool ExpandInLegend { get; set; }
    }

    public class MgLayerGroupCollection : MgCollection<MgLayerGroup>
    {

        public MgLayerGroup GetItem(string name)
        {
            var item = Items.FirstOrDefault(g => g.Name == name);
            if (item == null) throw new MgObjectNotFoundException("Layer group not found: " + name);
            return item;
        }

        public bool Contains(string name) { return Items.Any(g => g.Name == name); }

        public override void Add(MgLayerGroup group)
        {
            if (Contains(group.Name)) throw new MgDuplicateObjectException("Duplicate layer group: " + group.Name);
            Items.Add(group);
        }

    }

    public class MgLayerBase : MgLayerItem
    {
        internal string SessionId;
        private bool _refresh;

        internal MgLayerBase() { }

        /// <summary>A layer of the given layer definition, read for its feature source, class and geometry.</summary>
        public MgLayerBase(MgResourceIdentifier layerDefinition, MgResourceService resourceService)
        {
            SessionId = resourceService.SessionId;
            LayerDefinition = layerDefinition;
            Name = layerDefinition.Name;
            LegendLabel = "";
            Visible = true;
            Selectable = true;
            DisplayInLegend = true;
            var content = new XmlDocument();
            content.LoadXml(resourceService.GetResourceContent(layerDefinition).ToString());
            var vector = content.GetElementsByTagName("VectorLayerDefinition").Cast<XmlElement>().FirstOrDefault();
            if (vector != null)
            {
                FeatureSourceId = vector["ResourceId"] != null ? vector["ResourceId"].InnerText.Trim() : "";
                FeatureClassName = vector["FeatureName"] != null ? vector["FeatureName"].InnerText.Trim() : "";
                GeometryProperty = vector["Geometry"] != null ? vector["Geometry"].InnerText.Trim() : "";
                Filter = vector["Filter"] != null ? vector["Filter"].InnerText.Trim() : "";
            }
        }

        internal string GeometryProperty = "";
        internal string Filter = "";

        public bool Selectable { get; set; }
        public void SetSelectable(bool selectable) { Selectable = selectable; }
        public MgResourceIdentifier LayerDefinition { get; internal set; }
        public MgResourceIdentifier GetLayerDefinition() { return LayerDefinition; }
        public string FeatureSourceId { get; internal set; }
        public string GetFeatureSourceId() { return FeatureSourceId; }
        public string FeatureClassName { get; internal set; }
        public string GetFeatureClassName() { return FeatureClassName; }
        public void ForceRefresh() { _refresh = true; }
        public bool NeedsRefresh() { return _refresh; }

        /// <summary>The features of the layer's class in its feature source.</summary>
        public MgFeatureReader SelectFeatures(MgFeatureQueryOptions options)
        {
            return new MgFeatureService(SessionId).SelectFeatures(new MgResourceIdentifier(FeatureSourceId), FeatureClassName, options);
        }

        internal MgClassDefinition ClassDefinition()
        {
            string cls = FeatureClassName;
            int colon = cls.IndexOf(':');
            return new MgFeatureService(SessionId).GetClassDefinition(new MgResourceIdentifier(FeatureSourceId),
                colon < 0 ? "" : cls.Substring(0, colon), colon < 0 ? cls : cls.Substring(colon + 1));
        }
    }

    public class MgLayer : MgLayerBase
    {
        internal MgLayer() { }
        public MgLayer(MgResourceIdentifier layerDefinition, MgResourceService resourceService) : base(layerDefinition, resourceService) { }
    }

    public class MgLayerCollection : MgCollection<MgLayerBase>
    {

        public MgLayerBase GetItem(string name)
        {
            var item = Items.FirstOrDefault(l => l.Name == name);
            if (item == null) throw new MgObjectNotFoundException("Layer not found: " + name);
            return item;
        }

        public bool Contains(string name) { return Items.Any(l => l.Name == name); }
        public int IndexOf(string name) { return Items.FindIndex(l => l.Name == name); }

        public override void Add(MgLayerBase layer) { Insert(Items.Count, layer); }

        public void Insert(int index, MgLayerBase layer)
        {
            if (Contains(layer.Name)) throw new MgDuplicateObjectException("Duplicate layer: " + layer.Name);
            Items.Insert(index, layer);
        }

        public bool Remove(MgLayerBase layer) { return Items.Remove(layer); }

        public void RemoveAt(int index)
        {
            if (index < 0 || index >= Items.Count) throw new MgIndexOutOfRangeException("Layer index out of range: " + index);
            Items.RemoveAt(index);
        }

        public void Clear() { Items.Clear(); }
    }

    public class MgIndexOutOfRangeException : MgException { public MgIndexOutOfRangeException(string m) : base(m) { } }

    public class MgReadOnlyLayerCollection : MgCollection<MgLayerBase>
    {
        internal MgReadOnlyLayerCollection(List<MgLayerBase> items) { Items.AddRange(items); }
    }

    public class MgMapBase
    {
        internal string SessionId;
        protected readonly MgLayerCollection Layers = new MgLayerCollection();
        protected readonly MgLayerGroupCollection Groups = new MgLayerGroupCollection();

        public string Name { get; protected set; }
        public string GetName() { return Name; }
        /// <summary>
        /// The map's name serves as its object id here, whereas MapGuide gives each map its own
        /// unique id.
        /// </summary>
        public string GetObjectId() { return Name; }
        public MgResourceIdentifier MapDefinition { get; protected set; }
        public string MapSRS { get; protected set; }
        public string GetMapSRS() { return MapSRS; }
        public MgLayerCollection GetLayers() { return Layers; }
        public MgLayerGroupCollection GetLayerGroups() { return Groups; }
    }

    public class MgMap : MgMapBase
    {
        public MgMap() { }
        /// <summary>
        /// The connection is ignored, so each later call must supply its own resource service,
        /// unlike MapGuide, where a map built from a connection can open or create itself through
        /// it.
        /// </summary>
        public MgMap(MgSiteConnection connection) { }

        internal static MgResourceIdentifier RuntimeId(string sessionId, string mapName, string type)
        {
            return new MgResourceIdentifier("Session:" + sessionId + "//" + mapName + "." + type);
        }

        /// <summary>Opens the session's runtime map; the first time, creates it from the Library map definition of that name.</summary>
        public void Open(MgResourceService resourceService, string mapName)
        {
            if (string.IsNullOrEmpty(resourceService.SessionId)) throw new MgException("A runtime map needs a session.");
            SessionId = resourceService.SessionId;
            var id = RuntimeId(SessionId, mapName, "Map");
            if (!resourceService.ResourceExists(id))
            {
                string library = Path.Combine(Server.Repository, "Library");
                string file = Directory.Exists(library)
                    ? Directory.GetFiles(library, mapName + ".MapDefinition", SearchOption.AllDirectories).OrderBy(f => f).FirstOrDefault()
                    : null;
                if (file == null) throw new MgResourceNotFoundException("Map was not found: " + mapName);
                string relative = file.Substring(library.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                Create(resourceService, new MgResourceIdentifier("Library://" + relative), mapName);
                Save(resourceService);
                return;
            }
            Load(resourceService, XElement.Parse(resourceService.GetResourceContent(id).ToString()));
        }

        /// <summary>
        /// Only the coordinate system, the groups and the layers are taken from the definition
        /// here, whereas MapGuide's Create also reads the map's extents and sets up its initial
        /// view.
        /// </summary>
        public void Create(MgResourceService resourceService, MgResourceIdentifier mapDefinition, string mapName)
        {
            SessionId = resourceService.SessionId;
            Name = mapName;
            MapDefinition = mapDefinition;
            Layers.Clear();
            var definition = XElement.Parse(resourceService.GetResourceContent(mapDefinition).ToString());
            MapSRS = (string)definition.Element("CoordinateSystem") ?? "";
            foreach (var g in definition.Elements("MapLayerGroup"))
                Groups.Add(new MgLayerGroup((string)g.Element("Name"))
                {
                    Visible = Flag(g, "Visible", true), DisplayInLegend = Flag(g, "ShowInLegend", true),
                    LegendLabel = (string)g.Element("LegendLabel") ?? "", GroupName = (string)g.Element("Group") ?? ""
                });
            foreach (var l in definition.Elements("MapLayer"))
            {
                var layer = new MgLayer(new MgResourceIdentifier((string)l.Element("ResourceId")), resourceService)
                {
                    Name = (string)l.Element("Name"), Visible = Flag(l, "Visible", true), Selectable = Flag(l, "Selectable", true),
                    DisplayInLegend = Flag(l, "ShowInLegend", true), LegendLabel = (string)l.Element("LegendLabel") ?? "",
                    GroupName = (string)l.Element("Group") ?? ""
                };
                Layers.Add(layer);
            }
            Link();
        }

        private static bool Flag(XElement e, string name, bool otherwise)
        {
            var v = e.Element(name);
            return v == null ? otherwise : v.Value.Trim().ToLowerInvariant() == "true";
        }

        private void Link()
        {
            foreach (var g in Groups) g.Group = Groups.FirstOrDefault(p => p.Name == g.GroupName && g.GroupName != "");
            foreach (var l in Layers) l.Group = Groups.FirstOrDefault(p => p.Name == l.GroupName && l.GroupName != "");
        }

        private void Load(MgResourceService resourceService, XElement map)
        {
            Name = (string)map.Attribute("Name");
            MapDefinition = new MgResourceIdentifier((string)map.Attribute("MapDefinition"));
            MapSRS = (string)map.Attribute("SRS");
            foreach (var g in map.Elements("Group"))
                Groups.Add(new MgLayerGroup((string)g.Attribute("Name"))
                {
                    ObjectId = (string)g.Attribute("ObjectId"), Visible = (bool)g.Attribute("Visible"),
                    DisplayInLegend = (bool)g.Attribute("DisplayInLegend"), LegendLabel = (string)g.Attribute("LegendLabel"),
                    GroupName = (string)g.Attribute("Group")
                });
            foreach (var l in map.Elements("Layer"))
                Layers.Add(new MgLayer
                {
                    SessionId = SessionId, Name = (string)l.Attribute("Name"), ObjectId = (string)l.Attribute("ObjectId"),
                    LayerDefinition = new MgResourceIdentifier((string)l.Attribute("LayerDefinition")),
                    FeatureSourceId = (string)l.Attribute("FeatureSourceId"), FeatureClassName = (string)l.Attribute("FeatureClassName"),
                    GeometryProperty = (string)l.Attribute("Geometry"), Filter = (string)l.Attribute("Filter"),
                    LegendLabel = (string)l.Attribute("LegendLabel"), Visible = (bool)l.Attribute("Visible"),
                    Selectable = (bool)l.Attribute("Selectable"), DisplayInLegend = (bool)l.Attribute("DisplayInLegend"),
                    GroupName = (string)l.Attribute("Group")
                });
            Link();
        }

        public void Save(MgResourceService resourceService)
        {
            var map = new XElement("RuntimeMap", new XAttribute("Name", Name), new XAttribute("MapDefinition", MapDefinition.ToString()),
                new XAttribute("SRS", MapSRS ?? ""),
                Groups.Select(g => new XElement("Group", new XAttribute("Name", g.Name), new XAttribute("ObjectId", g.ObjectId),
                    new XAttribute("Visible", g.Visible), new XAttribute("DisplayInLegend", g.DisplayInLegend),
                    new XAttribute("LegendLabel", g.LegendLabel ?? ""), new XAttribute("Group", g.Group == null ? "" : g.Group.Name))),
                Layers.Select(l => new XElement("Layer", new XAttribute("Name", l.Name), new XAttribute("ObjectId", l.GetObjectId()),
                    new XAttribute("LayerDefinition", l.LayerDefinition.ToString()), new XAttribute("FeatureSourceId", l.FeatureSourceId ?? ""),
                    new XAttribute("FeatureClassName", l.FeatureClassName ?? ""), new XAttribute("Geometry", l.GeometryProperty ?? ""),
                    new XAttribute("Filter", l.Filter ?? ""), new XAttribute("LegendLabel", l.LegendLabel ?? ""),
                    new XAttribute("Visible", l.Visible), new XAttribute("Selectable", l.Selectable),
                    new XAttribute("DisplayInLegend", l.DisplayInLegend), new XAttribute("Group", l.Group == null ? "" : l.Group.Name))));
            resourceService.SetResource(RuntimeId(resourceService.SessionId, Name, "Map"), new MgByteReader(map.ToString(), MgMimeType.Xml), null);
        }
    }

    /// <summary>Selected features by layer and class, saved with the session as the selection XML (FeatureSet).</summary>
    public class MgSelection : MgSelectionBase
    {
        public MgSelection() { }
        public MgSelection(MgMap map) : base(map) { }

        public void Open(MgResourceService resourceService, string mapName)
        {
            Clear();
            var id = MgMap.RuntimeId(resourceService.SessionId, mapName, "Selection");
            if (resourceService.ResourceExists(id)) FromXml(resourceService.GetResourceContent(id).ToString());
        }

        public void Save(MgResourceService resourceService, string mapName)
        {
            resourceService.SetResource(MgMap.RuntimeId(resourceService.SessionId, mapName, "Selection"), new MgByteReader(ToXml(), MgMimeType.Xml), null);
        }
    }

    public class MgSelectionBase
    {
        private readonly MgMapBase _map;
        private readonly List<Entry> _entries = new List<Entry>();

        private class Entry
        {
            public MgLayerBase Layer;
            public string ClassName;
            public readonly List<object> Ids = new List<object>();
        }

        public MgSelectionBase() { }
        public MgSelectionBase(MgMapBase map) { _map = map; }

        private Entry For(MgLayerBase layer, string className)
        {
            var entry = _entries.FirstOrDefault(e => e.Layer.GetObjectId() == layer.GetObjectId() && e.ClassName == className);
            if (entry == null) _entries.Add(entry = new Entry { Layer = layer, ClassName = className });
            return entry;
        }

        private static void AddId(Entry entry, object id)
        {
            if (!entry.Ids.Any(i => i.Equals(id))) entry.Ids.Add(id);
        }

        public void AddFeatures(MgLayerBase layer, MgFeatureReader features, int nFeatures)
        {
            var identity = features.GetClassDefinition().Identity;
            if (identity == null) throw new MgInvalidArgumentException("The class has no identity property.");
            var entry = For(layer, layer.FeatureClassName);
            int count = 0;
            while ((nFeatures == 0 || count < nFeatures) && features.ReadNext())
            {
                AddId(entry, Read(features, identity));
                count++;
            }
        }

        private static object Read(MgReader reader, MgDataPropertyDefinition identity)
        {
            // The stub reads a single identity property, as Int64, as String or else through
            // GetInt32 for every other type, whereas MapGuide keeps every identity property of a
            // class with its own type.
            switch (identity.DataType)
            {
                case MgPropertyType.Int64: return reader.GetInt64(identity.Name);
                case MgPropertyType.String: return reader.GetString(identity.Name);
                default: return reader.GetInt32(identity.Name);
            }
        }

        public void AddFeatureIdInt32(MgLayerBase layer, string className, int identifier) { AddId(For(layer, className), identifier); }

        public void AddFeatureIds(MgLayerBase layer, string className, MgPropertyCollection identityProperties)
        {
            // Each property in the collection becomes a separate id here, whereas MapGuide treats
            // the whole collection as the composite identity of one feature.
            foreach (var p in identityProperties.OfType<MgNullableProperty>()) AddId(For(layer, className), p.Raw);
        }

        public MgReadOnlyLayerCollection GetLayers()
        {
            var layers = _entries.Where(e => e.Ids.Count > 0).Select(e => e.Layer).Distinct().ToList();
            return layers.Count == 0 ? null : new MgReadOnlyLayerCollection(layers);
        }

        /// <summary>The filter that selects the layer's selected features: "ID=1 OR ID=2".</summary>
        public string GenerateFilter(MgLayerBase layer, string className)
        {
            var entry = _entries.FirstOrDefault(e => e.Layer.GetObjectId() == layer.GetObjectId() && e.ClassName == className);
            if (entry == null || entry.Ids.Count == 0) return "";
            string key = layer.ClassDefinition().Identity.Name;
            return string.Join(" OR ", entry.Ids.Select(id => key + "=" + (id is string ? "'" + ((string)id).Replace("'", "''") + "'" : id.ToString())));
        }

        public void Clear() { _entries.Clear(); }

        public string ToXml()
        {
            var set = new XElement("FeatureSet");
            foreach (var layer in _entries.Where(e => e.Ids.Count > 0).GroupBy(e => e.Layer.GetObjectId()))
                set.Add(new XElement("Layer", new XAttribute("id", layer.Key),
                    layer.Select(e => new XElement("Class", new XAttribute("id", e.ClassName), e.Ids.Select(id => new XElement("ID", Encode(id)))))));
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + set.ToString(SaveOptions.DisableFormatting);
        }

        private static string Encode(object id)
        {
            if (id is int) return Convert.ToBase64String(BitConverter.GetBytes((int)id));
            if (id is long) return Convert.ToBase64String(BitConverter.GetBytes((long)id));
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(Convert.ToString(id)));
        }

        internal void FromXml(string xml)
        {
            if (_map == null) throw new MgException("A selection read from XML needs its map.");
            foreach (var layer in XElement.Parse(xml).Elements("Layer"))
            {
                var mapLayer = _map.GetLayers().FirstOrDefault(l => l.GetObjectId() == (string)layer.Attribute("id"));
                if (mapLayer == null) continue;
                var identity = mapLayer.ClassDefinition().Identity;
                foreach (var cls in layer.Elements("Class"))
                {
                    var entry = For(mapLayer, (string)cls.Attribute("id"));
                    foreach (var id in cls.Elements("ID"))
                    {
                        byte[] bytes = Convert.FromBase64String(id.Value);
                        object value = identity.DataType == MgPropertyType.Int64 ? BitConverter.ToInt64(bytes, 0)
                            : identity.DataType == MgPropertyType.String ? (object)Encoding.UTF8.GetString(bytes)
                            : BitConverter.ToInt32(bytes, 0);
                        AddId(entry, value);
                    }
                }
            }
        }
    }
}
