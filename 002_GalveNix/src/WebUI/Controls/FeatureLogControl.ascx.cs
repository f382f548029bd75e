/*
 * Shows a feature's change log as nested repeaters. The outer repeater binds to the log's entries,
 * and each entry, taken as a string dictionary, binds an inner "LogItem" repeater of key/value
 * rows. Nothing binds unless a parent sets LogSource before this control loads.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using WebUI.Controls;
using GalveNix.Core;
using System.Web.UI;

namespace WebUI.Controls
{
	public partial class FeatureLogControl : UserControl
	{
		protected Repeater LogRepeater;

		public FeatureLog LogSource { get; set; }
		public string Title { get; set; }

		#region events
		/// <summary>
		/// Binds the inner repeater for each data row. Headers, footers and separators have no data
		/// item, so they are skipped.
		/// </summary>
		protected void OnLogItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			RepeaterItem item = e.Item;
			if (item.ItemType == ListItemType.Item ||
				item.ItemType == ListItemType.AlternatingItem)
			{
				Repeater rpLog = item.FindControl("LogItem") as Repeater;
				// An entry that is not a Dictionary<string, string> gives a null data source, so
				// its inner repeater shows nothing.
				rpLog.DataSource = item.DataItem as Dictionary<string, string>;
				rpLog.DataBind();
			}
		}
		protected void Page_Load(object sender, EventArgs e)
		{
			// With no LogSource set, the outer repeater is never bound and renders empty.
			if (LogSource != null)
			{
				LogRepeater.DataSource = LogSource.Entries;
				LogRepeater.DataBind();
			}
		}
		#endregion
	}
}
