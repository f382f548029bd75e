/*
 * Loads the change history of one feature. The constructor queries the feature class named after
 * the layer's class plus Log, selecting rows whose ItemId equals the feature's FeatId. Each row
 * becomes a map from property alias to value text, with the current feature's property list
 * serving as the columns. The rows are reversed before being stored in Entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OSGeo.MapGuide;

namespace GalveNix.Core
{
    /// <summary>
    /// Class for loging the changes made to feature
    /// </summary>
    public class FeatureLog
    {
        private Feature _feature;
        private ZenvivelMgHelper _helper;

        public string FeatureClassName { get; set; }

        public string FeatureLogClassName
        {
            get
            {
                return FeatureClassName + "Log";
            }
        }

        public int ItemId { get; set; }

        public MgLayer ItemLayer { get; set; }

        public Dictionary<string, string>[] Entries { get; set; }

        public FeatureLog(ZenvivelMgHelper helper, Feature feature)
        {
            this._helper = helper;
            this._feature = feature;

            var options = new MgFeatureQueryOptions();
            options.SetFilter(string.Format("ItemId={0}", feature.FeatId));

            MgFeatureReader featureReader = this._helper.FeatureService.SelectFeatures(
                new MgResourceIdentifier(feature.Layer.FeatureSourceId),
                feature.Layer.FeatureClassName + "Log", options);

            var entries = new List<Dictionary<string, string>>();
            try
            {
                while (featureReader.ReadNext())
                {
                    var rowEntries = new Dictionary<string, string>();
                    foreach (var kvp in feature.Properties)
                    {
                        var value = this._helper.GetFeaturePropertyValue(featureReader, kvp.Key, true).ToString();
                        // Add throws ArgumentException if two properties share an alias.
                        rowEntries.Add(kvp.Value.Alias, value);
                    }

                    entries.Add(rowEntries);
                }
            }
            finally
            {
                // Closed in finally so the reader is released even when reading a value throws.
                featureReader.Close();
            }

            // Reverses the reader's order; for example, rows A, B, C become C, B, A.
            entries.Reverse();
            this.Entries = entries.ToArray();
        }
    }
}
