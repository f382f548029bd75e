using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Linq;
using System.Web.UI.WebControls;
using GalveNix.Core;
using CALVETIA.Core;
using OSGeo.MapGuide;

namespace GalveNix.Controls
{
	/// <summary>
	/// User control that shows, adds or deletes the maintenance record tied to one feature of the
	/// parent layer. It stays inert until Activate has been called with a helper.
	/// </summary>
	public class MaintenanceControl : System.Web.UI.UserControl
	{
		private bool _activated = false;
		private Feature		 _feature;
		private ZenvivelMgHelper  _helper;
		private string		 _infraType;
		private ZenvivelMaintenanceHelper _maintHelper;
		private MgLayer		 _parentLayer;
		private int			 _uid;

		protected Panel panelNewEntry;
		protected DropDownList ddlInfraType;
		protected Button btnAdd;
		protected Panel panelDeleteEntry;
		protected Button btnDelete;
		protected FeatureEditorControl MaintenanceEditorControl;
		protected WebUI.Controls.FeatureLogControl featureLogControl;

		public event EventHandler RefreshRequired;

		/// <summary>
		/// Activate the control (pass data objects etc...)
		/// </summary>
		/// <param name="helper">Object of type ZenvivelMgHelper</param>
		/// <param name="uidKey">UID field identificator</param>
		public void Activate(ZenvivelMgHelper helper, string uidKey, int uid, MgLayer parentLayer)
		{
			if (helper != null)
			{
				_helper = helper;
				_uid = uid;
				_parentLayer = parentLayer;
				_maintHelper = new ZenvivelMaintenanceHelper(_helper, parentLayer, uidKey);
				// The control is active only when the maintenance helper reports the module as
				// allowed. A null helper always leaves it inactive.
				_activated = _maintHelper.ModuleAllowed;
			}
			else
			{
				_activated = false;
			}
		}

		/// <summary>
		/// User wants to add "maintenance" attribute to this object.
		/// </summary>
		protected void AddNewFeature(object sender, EventArgs e)
		{
			//Create a new layer on the map with the new feature.
			_maintHelper.CreateNew(_uid, ddlInfraType.SelectedValue);
			//Open this layer to add
			GetMaintenanceFeature();
			//Put the FeatureCard in Edit mode to allow immediate updates.
			DetailsView featureCard = (DetailsView)MaintenanceEditorControl.FindControl("_FeatureCard");
			// Edit mode is set before DataBind so the new record opens ready for input rather than
			// read-only.
			featureCard.ChangeMode(DetailsViewMode.Edit);
			featureCard.DataBind();
		}

		/// <summary>
		/// true shows the editor, log and delete panel; false shows only the add-entry panel. The
		/// two states never show together.
		/// </summary>
		private void ChangeMode(bool updateMode)
		{
			panelNewEntry.Visible = !updateMode;
			panelDeleteEntry.Visible = updateMode;
			MaintenanceEditorControl.Visible = updateMode;
			featureLogControl.Visible = updateMode;
		}

		/// <summary>
		/// User wants to delete "maintenance" attribute from this object
		/// </summary>
		protected void DeleteFeature(object sender, EventArgs e)
		{
			if (_feature != null)
			{
				// Deletes only when GetMaintenanceFeature has loaded a record.
				_maintHelper.DeleteFeature(_feature.FeatId);
				ChangeMode(false);
			}
		}

		//Forces a refresh on the entire mapAjax.aspx page
		private void ForceRefresh()
		{
			if (RefreshRequired != null)
			{
				RefreshRequired(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Loads the record for _uid from the first layer whose name starts with "Maint_" and
		/// switches to update mode. With no such layer, or no matching record (UID 0 counts as
		/// none), it falls back to add mode.
		/// </summary>
		private void GetMaintenanceFeature()
		{
			//Go through all mgLayer collection and find the one starting with Maint_
			string maintenanceLayerName = string.Empty;
			foreach (MgLayerBase lyr in _helper.Map.GetLayers())
			{
				if (lyr.GetName().StartsWith("Maint_"))
				{
					maintenanceLayerName = lyr.GetName();
					break;
				}
			}
			if (String.IsNullOrEmpty(maintenanceLayerName))
			{
				ChangeMode(false);
				return;
			}

            // With _uid 42 this gives "UID=42 AND FeatureSource='<source id>'". The source id
            // keeps records of different layers that share a UID apart.
            string _filter = String.Format("UID={0} AND FeatureSource='{1}'", _uid, _parentLayer.GetFeatureSourceId());
            
            _feature = Feature.GetSingleFeature(_helper, _filter, maintenanceLayerName);
            
            if (_feature == null || _feature.UID == 0)
			{
				ChangeMode(false);
				return;
			}
			ChangeMode(true);

			//Setup available values for picklist of maintenance state
			_feature.Properties["OperationType"].AviableValues = new List<string>();
			_feature.Properties["OperationType"].AviableValues.Add("לא מוגדר");
			_feature.Properties["OperationType"].AviableValues.Add("שבר");
			_feature.Properties["OperationType"].AviableValues.Add("מונעת");
			_feature.Properties["OperationType"].AviableValues.Add("מתוכננת");

			//Setup available values for picklist of maintenance statuses
			_feature.Properties["Status"].AviableValues = new List<string>();
			_feature.Properties["Status"].AviableValues.Add("פתוח");
			_feature.Properties["Status"].AviableValues.Add("סגור");
			_feature.Properties["Status"].AviableValues.Add("בטיפול");
			_feature.Properties["Status"].AviableValues.Add("מושהה");

			//Readonly infrastructure type
			_feature.Properties["InfrastructureType"].IsReadOnly = true;

			//Create log using feature. It creates the log according to the update attributes (UpdatedDate, UpdatedBy,...)
			_feature.InsertToLog = true;
			FeatureLog log = new FeatureLog(_helper, _feature);

			//Give log to feature to view on control
			featureLogControl.LogSource = log;


			//Find the feature and show it in FeatureCard format.
			MaintenanceEditorControl.Filter = String.Format("FeatId={0}", _feature.FeatId);
			MaintenanceEditorControl.Activate(_helper, _feature);
			MaintenanceEditorControl.Visible = true;
			MaintenanceEditorControl.FeatureCard_Init();
		}


		/// <summary>
		/// This method will be triggered if the feature card wants to update the table.
		/// This control wants to pass it through the Control Event refreshRequired.
		/// </summary>
		protected void MaintenanceEditorControl_RefreshRequired(object sender, EventArgs e)
		{
			ForceRefresh();
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// Wired in OnInit so the editor's refresh event is hooked before postback events fire.
			MaintenanceEditorControl.RefreshRequired += new EventHandler(MaintenanceEditorControl_RefreshRequired);
		}

		protected void Page_Load(object sender, EventArgs e)
		{
            
			if (_activated)
			{
				// A newly attached maintenance layer needs the whole map page refreshed before it
				// shows up.
				if (_maintHelper.NewLayerAttached)
				{
					ForceRefresh();
				}
				GetMaintenanceFeature();
				// Items are added only on first load; on postback the dropdown restores them from
				// view state.
				if (!IsPostBack)
				{
					foreach (KeyValuePair<string, string> entry in _maintHelper.InfrastructureTypes)
					{
						ddlInfraType.Items.Add(entry.Value);
					}
					_infraType = _maintHelper.GetInfrastuctureType(_parentLayer.GetFeatureSourceId());
					if (string.IsNullOrEmpty(_infraType))
					{
						_infraType = _maintHelper.InfrastructureTypes["none"];
					}
					else
					{
						// When the parent layer's source has a known infrastructure type, the user
						// cannot change it. Otherwise the "none" entry is preselected and left
						// editable.
						ddlInfraType.Enabled = false;
					}
					// Items added by string have Value equal to Text, so _infraType must match a
					// display value. If nothing matches, IndexOf gives -1 and the selection is
					// cleared.
					ddlInfraType.SelectedIndex = ddlInfraType.Items.IndexOf(ddlInfraType.Items.FindByValue(_infraType));
					ddlInfraType.DataBind();
				}
			}
		}

		public bool Activated
		{
			get { return _activated; }
		}
	}
}
