/*
 * Loads one project's settings from XML/mgProjects.xml under the application's physical path,
 * chosen by project ID, into read-only fields. The derived properties then build resource paths
 * from the project path and those fields. The constructor throws InternalSiteException when the
 * file is missing, the ID has no PROJECT element, or a required element or attribute cannot be
 * read. The search fields are read only when search is allowed, and otherwise stay null.
 */
using System;
using System.Xml;
using System.Web;
using System.IO;
using OSGeo.MapGuide;

namespace GalveNix
{
    public class MapSettings
    {
        private string _mapguideUrl;
        private string _mapGuideUser;
        private string _mapguidePass;
        private int _projectID;
        private string _libraryName;
        private string _projectPath;
        private string _mapName;
        private string _layoutName;
        private bool _searchAllowed;
        private string _searchLayer;    // Contains a layer name if we want to search layer by layer and not the whole feature class
        private string _searchFeature;  // Contains a feature name if we want to search a feature class (layers might be included)
        private string _searchKeyName;  // Set it to the feature's ID column
        private string _searchTextField;// Set it to the name of text field we want to search
		
        public int ProjectId
        {
            get
            {
                return _projectID;
            }
        }

        public string LibraryName
        {
            get
            {
                return _libraryName;
            }
        }

        public string ProjectPath
        {
            get {
                return _projectPath;
            }
        }
        
        public string MapName
        {
            get
            {
                return _mapName;
            }
        }

        public string LayoutName
        {
            get
            {
                return _layoutName;
            }
        }
        
        public bool SearchAllowed
        {
            get
            {
                return _searchAllowed;
            }
        }

        public string SearchLayer
        {
            get
            {
                return _searchLayer;
            }
        }

        public string SearchFeature
        {
            get
            {
                return _searchFeature;
            }
        }

        public string SearchKeyName
        {
            get
            {
                return _searchKeyName;
            }
        }

        public string SearchTextField
        {
            get
            {
                return _searchTextField;
            }
        }

        /// <summary>
        /// For example, with project path "X" and map "M" this gives "X/Maps/M.MapDefinition".
        /// </summary>
        public string MapDefinition
        {
            get
            {
                return string.Format("{0}/Maps/{1}.MapDefinition", _projectPath, MapName);
            }
        }

        public string LayoutDefinition
        {
            get
            {
                return string.Format("{0}/Layouts/{1}.WebLayout", _projectPath, LayoutName);
            }
        }

        /// <summary>
        /// SearchFeature is null unless search is allowed, and string.Format renders null as empty,
        /// so the result is then "X/Data/.FeatureSource".
        /// </summary>
        public string FeaturePath
        {
            get
            {
                return string.Format("{0}/Data/{1}.FeatureSource", _projectPath, SearchFeature);
            }
        }

        /// <summary>
        /// Like FeaturePath, this becomes "X/Layers/.LayerDefinition" when search is not allowed,
        /// because SearchLayer is null.
        /// </summary>
        public string SearchLayerDefinition
        {
            get
            {
                return string.Format("{0}/Layers/{1}.LayerDefinition", _projectPath, SearchLayer);
            }
        }

        public MapSettings(int ProjectId)
        {
            string xmlPath = Path.Combine(HttpContext.Current.Request.ServerVariables["APPL_PHYSICAL_PATH"], "XML\\mgProjects.xml");
            if (!File.Exists(xmlPath))
            {
                throw new InternalSiteException("Settings file not found");
            }

            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(xmlPath);

            // The XmlNodeList indexer returns null when no node matches, so an unknown ID reaches
            // the null check below. When several PROJECT elements share an ID, the first one is
            // used.
            XmlNode projectNode = xDoc.SelectNodes(string.Format("/PROJECTS/PROJECT[@ID=\"{0}\"]", ProjectId))[0];
            
            if (projectNode == null)
            {
                throw new InternalSiteException("Project not found");
            }

            // Any failure in here, such as a missing MAP element making InnerText throw, is
            // replaced by a single "Invalid configuration file" error, and the original exception
            // is not kept.
            try
            {

                _projectID = ProjectId;

                _mapName = projectNode.SelectSingleNode("MAP").InnerText;
                _layoutName = projectNode.SelectSingleNode("LAYOUT").InnerText;
                _projectPath = projectNode.Attributes["PATH"].Value;

                // The SEARCH element and its ALLOWED attribute are required even when search is
                // off. The comparison is case-sensitive, so "True" turns search off.
                string SearchStatus = projectNode.SelectSingleNode("SEARCH").Attributes["ALLOWED"].Value;
                if (SearchStatus == "true")
                {
                    _searchAllowed = true;
                }
                else
                {
                    _searchAllowed = false;
                }

                // FEATURE, KEYNAME, TEXTFIELD and LAYER under SEARCH are required only when search
                // is allowed.
                if (_searchAllowed == true)
                {
                    _searchFeature = projectNode.SelectSingleNode("SEARCH/FEATURE").InnerText;
                    _searchKeyName = projectNode.SelectSingleNode("SEARCH/KEYNAME").InnerText;
                    _searchTextField = projectNode.SelectSingleNode("SEARCH/TEXTFIELD").InnerText;
                    _searchLayer = projectNode.SelectSingleNode("SEARCH/LAYER").InnerText;
                }
            }
            catch (Exception)
            {
                throw new InternalSiteException("Invalid configuration file");
            }
        }
    }
}
