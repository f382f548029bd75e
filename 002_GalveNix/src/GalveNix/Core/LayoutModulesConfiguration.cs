using System;
using System.Web;
using System.Xml;
using OSGeo.MapGuide;

namespace GalveNix.Core
{
    /// <summary>
    /// This class handles the project xml describing the modules found on each layout
    /// </summary>
    public class LayoutModulesConfiguration
    {
        /// <summary>
        /// The layout id is kept as given. This class does not check it.
        /// </summary>
        readonly string _layoutId;

        public LayoutModulesConfiguration(string layoutId)
        {
            _layoutId = layoutId;
        }

        /// <summary>
        /// The settings of a module on this layout, from XML/LayoutModules.xml:
        /// Layout[@Id]/Module[@Name]/Property[@Name, @Type, @Value].
        /// </summary>
        public ModuleConfig GetModuleConfig(string moduleName)
        {
            var config = new ModuleConfig();
            var document = new XmlDocument();
            document.Load(HttpContext.Current.Server.MapPath("~/XML/LayoutModules.xml"));
            foreach (XmlElement node in document.SelectNodes(string.Format("/LayoutModules/Layout[@Id=\"{0}\"]/Module[@Name=\"{1}\"]/Property", _layoutId, moduleName)))
            {
                var definition = new ConfigPropertyDefinition { ModuleName = moduleName, Name = node.GetAttribute("Name"), Type = (ConfigPropertyType)Enum.Parse(typeof(ConfigPropertyType), node.GetAttribute("Type")) };
                definition.SetDefaultValue(node.GetAttribute("Value"));
                config[definition.Name] = new ConfigProperty { Name = definition.Name, Type = definition.Type, Value = definition.DefaultValue };
            }
            return config;
        }
    }
}
