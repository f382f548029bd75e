using System;
using System.Web;
using System.Xml;
using OSGeo.MapGuide;

namespace GalveNix.Core
{
    /// <summary>
    /// The map server connection of one viewer session: its services, its runtime map and the
    /// saved selection of that map, and typed reading of feature values.
    /// </summary>
    public class ZenvivelMgHelper
    {
        public string _projectname;

        private readonly string _mapName;
        private readonly string _layout;
        private readonly MgSiteConnection _connection;
        private MgResourceService _resourceService;
        private MgFeatureService _featureService;
        private MgMap _map;
        private MgSelection _selection;

        public ZenvivelMgHelper(string session, string mapName, string layout)
        {
            utilityfunctions.InitializeWebTiers();
            _mapName = mapName;
            _layout = layout;
            _connection = new MgSiteConnection();
            _connection.Open(new MgUserInformation(session));
        }

        /// <summary>The web layout the session's viewer shows.</summary>
        public string Layout
        {
            get { return _layout; }
        }

        public MgResourceService ResourceService
        {
            get { return _resourceService ?? (_resourceService = (MgResourceService)_connection.CreateService(MgServiceType.ResourceService)); }
        }

        public MgFeatureService FeatureService
        {
            get { return _featureService ?? (_featureService = (MgFeatureService)_connection.CreateService(MgServiceType.FeatureService)); }
        }

        public MgMap Map
        {
            get
            {
                if (_map == null)
                {
                    _map = new MgMap(_connection);
                    _map.Open(ResourceService, _mapName);
                }
                return _map;
            }
        }

        public MgSelection Selection
        {
            get
            {
                if (_selection == null)
                {
                    _selection = new MgSelection(Map);
                    _selection.Open(ResourceService, _mapName);
                }
                return _selection;
            }
        }

        /// <summary>
        /// The data file of a feature source as XML/SDF_Files.xml names it, or an empty string
        /// when the feature source has no entry there.
        /// </summary>
        public string GetSdfFile(string featureSourceId)
        {
            var document = new XmlDocument();
            document.Load(HttpContext.Current.Server.MapPath("~/XML/SDF_Files.xml"));
            foreach (XmlElement node in document.SelectNodes("/root/FeatureSource"))
                if (node.GetAttribute("ID") == featureSourceId)
                    return node.GetAttribute("file");
            return string.Empty;
        }

        public object GetFeaturePropertyValue(MgFeatureReader reader, string propertyName)
        {
            return GetFeaturePropertyValue(reader, propertyName, false);
        }

        /// <summary>
        /// The property's value as its own type (DateTime for a date); a null value, or one of a
        /// type that has no plain value, gives null, or an empty string when nullAsEmpty is set.
        /// </summary>
        public object GetFeaturePropertyValue(MgFeatureReader reader, string propertyName, bool nullAsEmpty)
        {
            object empty = nullAsEmpty ? string.Empty : null;
            if (reader.IsNull(propertyName))
                return empty;
            switch (reader.GetPropertyType(propertyName))
            {
                case MgPropertyType.Boolean: return reader.GetBoolean(propertyName);
                case MgPropertyType.Byte: return reader.GetByte(propertyName);
                case MgPropertyType.Int16: return reader.GetInt16(propertyName);
                case MgPropertyType.Int32: return reader.GetInt32(propertyName);
                case MgPropertyType.Int64: return reader.GetInt64(propertyName);
                case MgPropertyType.Single: return reader.GetSingle(propertyName);
                case MgPropertyType.Double: return reader.GetDouble(propertyName);
                case MgPropertyType.String: return reader.GetString(propertyName);
                case MgPropertyType.DateTime:
                    MgDateTime date = reader.GetDateTime(propertyName);
                    return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
                default: return empty;
            }
        }
    }
}
