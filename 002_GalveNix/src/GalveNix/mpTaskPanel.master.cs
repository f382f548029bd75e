/*
 * Master page for task-panel pages that exposes its error panel. Content pages call
 * ShowErrorMessage to set the label text and show the panel.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalveNix
{
    public partial class mpTaskPanel : System.Web.UI.MasterPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        public void ShowErrorMessage(string message)
        {
            ErrorText = message;
            ErrorVisible = true;
        }

        /// <summary>
        /// Both properties read and write the errorText label and errorMessage panel directly,
        /// keeping no copy of their own.
        /// </summary>
        public string ErrorText { 
            get
            {
                return errorText.Text;
            } 
            set
            {
                errorText.Text = value;
            }
        }

        public bool ErrorVisible
        {
            get
            {
                return errorMessage.Visible;
            }
            set
            {
                errorMessage.Visible = value;
            }
        }
    }
}
