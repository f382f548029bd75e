using System.Web;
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
    }
}
