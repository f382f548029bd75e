using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CALVETIA.Core;

namespace WebUI.Controls
{
    public class FeatureLogControl : System.Web.UI.UserControl
    {
        protected Repeater LogRepeater;

        protected void OnLogItemDataBound(Object sender, RepeaterItemEventArgs e)
        {
            var logRepeater = e.Item;

            // Only data rows carry a DataItem; header, footer and separator rows have none and are
            // skipped.
            if (logRepeater.ItemType == ListItemType.Item || logRepeater.ItemType == ListItemType.AlternatingItem)
            {
                // The item template must contain a Repeater with ID "LogItem", otherwise the next
                // line throws.
                var repeater = logRepeater.FindControl("LogItem") as Repeater;
                repeater.DataSource = (logRepeater.DataItem as Dictionary<string, string>);
                repeater.DataBind();
            }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // LogSource must be set before Page_Load; if it is null the list stays unbound and
            // empty.
            if (LogSource != null)
            {
                LogRepeater.DataSource = LogSource.Entries;
                LogRepeater.DataBind();
            }
        }

        public FeatureLog LogSource { get; set; }

        public string Title { get; set; }
    }
}
