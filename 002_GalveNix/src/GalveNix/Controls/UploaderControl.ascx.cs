/*
 * Lets a user attach files to the feature selected on a MapGuide map, list them, and edit or
 * delete them. A host calls Activate before the page loads. Page_Load then saves the session,
 * project and map names from the request into ViewState on first load, finds the feature source
 * and feature id from the selection, and binds the repeater. Uploads and repeater commands use
 * those fields and rebind the list after each change. Errors during loading are passed to the host
 * through ControlError.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalveNix.Core;

namespace GalveNix.Controls
{
    public partial class UploaderControl : UserControl
    {
        /// <summary>
        /// Set only by Activate. Control fields do not survive a postback, so Activate must run on
        /// every request before Page_Load, or the uploader is hidden and an error is shown instead.
        /// </summary>
        private bool _activated;
        private ModuleConfig _config;
        /// <summary>
        /// Set in Page_Load from the current map selection, together with _featureSource.
        /// BindFileList, Delete and UploadFile all read them.
        /// </summary>
        private int _featureId;
        private string _featureSource;
        private ZenvivelMgHelper _helper;

        #region Events

        public event EventHandler<ErrorEventArgs> ControlError;

        #endregion

        #region Public Methods

        /// <summary>
        /// Activates the control.
        /// </summary>
        /// <param name="helper">zenvivel mg helper.</param>
        /// <param name="config">config.</param>
        public void Activate(ZenvivelMgHelper helper, ModuleConfig config)
        {
            _helper = helper;
            _config = config;
            _activated = true;
        }

        #endregion

        #region Private Methods

        private void BindFileList()
        {
            // Lists the stored files for this project, feature source and feature id.
            FileList.DataSource = CALVETIA.Core.ZenvivelFile.GetFiles(ViewState["ProjectName"].ToString(), _featureSource, _featureId);
            FileList.DataBind();
        }

        protected void OnFileListCommand(object source, RepeaterCommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "Edit":
                    SwitchMode(e.Item, true);
                    break;
                case "Update":
                    {
                        var fileId = 0L;
                        // A non-numeric argument leaves fileId at 0, and that value is still
                        // passed on.
                        long.TryParse(e.CommandArgument.ToString(), out fileId);
                        var description = ((TextBox)e.Item.FindControl("txtDescriptionUpdate")).Text;
                        ZenvivelFileManager.UpdateFile(ViewState["ProjectName"].ToString(), fileId, description);
                        BindFileList();
                        break;
                    }
                case "Delete":
                    {
                        var fileId = 0L;
                        long.TryParse(e.CommandArgument.ToString(), out fileId);
                        ZenvivelFileManager.DeleteFile(ViewState["ProjectName"].ToString(), _featureSource, _featureId,
                            fileId);
                        BindFileList();
                        break;
                    }
                case "Cancel":
                    SwitchMode(e.Item, false);
                    break;
            }
        }

        public string IdField { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    // Copied only on the first request. Postbacks read these values from ViewState
                    // instead of the request.
                    ViewState.Add("SESSION", Request["SESSION"]);
                    ViewState.Add("ProjectName", Request["ProjectName"]);
                    ViewState.Add("MAPNAME", Request["MAPNAME"]);
                    if (ViewState["IdField"] == null)
                    {
                        // Uses "FeatId" when the IdField property is empty. For example, IdField
                        // set to "ParcelId" stores that name instead.
                        ViewState.Add("IdField", string.IsNullOrEmpty(IdField) ? "FeatId" : IdField);
                    }
                }

                if (!_activated)
                {
                    lblControlError.Text = "אין אפשרות לבצע הפעולה לשכבה זו, אנא פנה למנהל מערכת";
                    panelControlError.Visible = true;
                    UploaderPanel.Visible = false;
                    return;
                }


                // Replaces the helper passed to Activate with one built from the stored session
                // and map names.
                _helper = new ZenvivelMgHelper(ViewState["SESSION"].ToString(), ViewState["MAPNAME"].ToString(), null);

                // Uses the feature source of the first selected layer only.
                _featureSource = _helper.Selection.GetLayers().GetItem(0).GetFeatureSourceId();
                try
                {
                    // A MapGuide error here puts its message in the error panel rather than
                    // raising ControlError, and loading goes on.
                    _featureId = ZenvivelFileManager.GetUidFromSelection(_helper, ViewState["IdField"].ToString());
                    UploaderPanel.Visible = true;
                }
                catch (OSGeo.MapGuide.MgException mgEx)
                {
                    lblControlError.Text = mgEx.GetExceptionMessage();
                    panelControlError.Visible = true;
                    UploaderPanel.Visible = false;
                }

                // Binds only on first load; after that, commands and uploads rebind the list
                // themselves.
                if (!IsPostBack)
                {
                    BindFileList();
                }
            }
            catch (OSGeo.MapGuide.MgException mgEx)
            {
                // Both catch branches pass the exception to the host through ControlError.
                ControlError(this, new ErrorEventArgs(mgEx));
            }
            catch (Exception ex)
            {
                ControlError(this, new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// In edit mode this shows FileEditPanel and hides the description label and the command
        /// panel; passing false reverses it.
        /// </summary>
        private static void SwitchMode(Control item, bool editMode)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            var lblDescription = (Label) item.FindControl("lblDescription");
            lblDescription.Visible = !editMode;

            var editPanel = (Panel) item.FindControl("FileEditPanel");
            editPanel.Visible = editMode;

            var commandPanel = (Panel) item.FindControl("CommandPanel");
            commandPanel.Visible = !editMode;
        }

        protected void UploadFile(object sender, EventArgs e)
        {
            // A missing or empty upload raises ControlError with a fixed message and stores
            // nothing.
            if (fileAsyncUpload.FileContent == null || fileAsyncUpload.FileContent.Length == 0)
            {
                ControlError(this, new ErrorEventArgs(new Exception("עליך לבחור קובץ.")));
                return;
            }

            // Encodes the description as HTML, so markup the user typed is stored as text.
            var description = HttpUtility.HtmlEncode(txtDescription.Text);

            // Relies on the helper and feature fields set by Page_Load earlier in this same
            // request.
            ZenvivelFileManager.AddFile(fileAsyncUpload.FileContent, ViewState["ProjectName"].ToString(),
                _helper.Map.GetName(), _featureSource, _featureId, fileAsyncUpload.FileName,
                description);

            // Clears the box so the next upload starts with no description.
            txtDescription.Text = "";
            BindFileList();
        }

        #endregion
    }
}
