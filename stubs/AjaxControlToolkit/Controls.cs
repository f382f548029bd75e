// Stand-in for AjaxControlToolkit, which no registry serves: the few server controls the pages
// declare, with the members the code uses, rendering plain HTML (no client-side script).
using System;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    /// <summary>The script manager of the pages that use the toolkit.</summary>
    public class ToolkitScriptManager : ScriptManager
    {
    }

    /// <summary>A control that extends the control named by TargetControlID; renders nothing of its own.</summary>
    public abstract class ExtenderControlBase : Control
    {
        public string TargetControlID { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class CalendarExtender : ExtenderControlBase
    {
        public string PopupButtonID { get; set; }
        public string Format { get; set; }
        public string CssClass { get; set; }
    }

    public enum MaskedEditType { Date }

    public enum MaskedEditInputDirection { RightToLeft }

    public class MaskedEditExtender : ExtenderControlBase
    {
        public string Mask { get; set; }
        public MaskedEditType MaskType { get; set; }
        public MaskedEditInputDirection InputDirection { get; set; }
    }

    /// <summary>Tab panels, all rendered one after another, each with its header.</summary>
    [ParseChildren(false), PersistChildren(true)]
    public class TabContainer : WebControl
    {
        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class TabPanel : WebControl, INamingContainer
    {
        public string HeaderText { get; set; }

        [TemplateContainer(typeof(TabPanel)), TemplateInstance(TemplateInstance.Single), PersistenceMode(PersistenceMode.InnerProperty), Browsable(false)]
        public ITemplate ContentTemplate { get; set; }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        protected override void OnInit(EventArgs e)
        {
            if (ContentTemplate != null) ContentTemplate.InstantiateIn(this);
            base.OnInit(e);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("<h3>" + HttpUtility.HtmlEncode(HeaderText) + "</h3>");
            base.RenderContents(writer);
        }
    }

    /// <summary>A file input whose posted file is read on the postback.</summary>
    public class AsyncFileUpload : WebControl
    {
        private HttpPostedFile File
        {
            get { return Page == null ? null : Page.Request.Files[UniqueID]; }
        }

        public string FileName { get { return File == null ? "" : Path.GetFileName(File.FileName); } }
        public Stream FileContent { get { return File == null ? null : File.InputStream; } }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"file\" name=\"" + UniqueID + "\" id=\"" + ClientID + "\" />");
        }
    }
}
