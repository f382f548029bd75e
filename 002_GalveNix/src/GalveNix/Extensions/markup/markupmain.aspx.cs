using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using OSGeo.MapGuide;
using System.Collections.Specialized;
using CALVETIA.Extensions.markup;



namespace GalveNix.Extensions.markup
{
    /// <summary>
    /// Summary description for markupmain.
    /// </summary>
    public class markupmain : utilityfunctions
    {
    
        protected System.Web.UI.WebControls.Literal UnSuccessText;
        public string errorMsg;
        public string errorDetail;
        public System.Collections.Specialized.NameValueCollection args;
        public MarkupManager markupManager;
        public System.Collections.Hashtable availableMarkup;
        public System.Collections.Hashtable openMarkup;
        public bool refreshMap = false;
        private string layoutId;
        public string _sesseion;
        public string _mapName;
        public MarkupCommand _command;



        /// <summary>
        /// Occurs when the Server Control loads into the Page object.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            //initialize the web tier
            this.InitializeWebTier();
            //get the session id (token)
            _sesseion = GetRequestParameters()["SESSION"];

            
            _mapName = GetRequestParameters()["MAPNAME"];
         

            //get the arguments for markup manager if exists pass it to the query string
            args = GetRequestParameters();
      
            // The manager reads its own arguments from the same request parameter collection.
            markupManager = new CALVETIA.Extensions.markup.MarkupManager(args);

            try
            {
          
                UnSuccessText.Visible = false;
                string command = utilityfunctions.GetParameter(args, "MARKUPCOMMAND");

                // With no command, the page only lists markup layers.
                if (command != null && command.Length > 0)
                {
                    // int.Parse throws on a non-numeric command. The general catch below turns
                    // that into errorMsg.
                    int commandType = int.Parse(command);
                       
                    switch (commandType)
                    {
                        // Edit is accepted but does nothing here.
                        case MarkupCommand.Edit : 
                            break;

                         // refreshMap tells the client page to reload the map after markup layers
                         // change.
                         case MarkupCommand.Create : 
                            markupManager.CreateMarkup(_sesseion, _mapName); 
                             //props will get refreshed since a new markup has been created
                            //through javascript it will refresh the props
                            refreshMap = true; 
                         break;
                        case MarkupCommand.Open : 
                            markupManager.OpenMarkup(); 
                             //props will gets refreshed since a new markup has been opened
                            //through javascript it will refresh the props
                            refreshMap = true; 
                         break;
                        case MarkupCommand.Delete : 
                            // When deletion fails, an inline error box is shown instead of
                            // throwing.
                            if (!markupManager.DeleteMarkup())
                            {
                                UnSuccessText.Visible = true;
                                UnSuccessText.Text =  "<div style='background-color:#F5D0D9; border:solid 1px #000000; width:200px; text-align:center;'>÷ééîåú øùåîåú úçæå÷ä, ÷ùåøåú ìùëáä äæå.<br/>ìà ðéúï ìîçå÷ àú äùëáä.</div>";
                            }
                            break;

                        case  MarkupCommand.Close : 
                            //props will get refreshed since a markup has been closed it will resize the markups found list 
                            //through javascript it will refresh the props

                            markupManager.CloseMarkup(); 
                            refreshMap = true; 
                         break;
                    }
                }
                //The available markups are all markups matching the map definition at run time.
                availableMarkup = markupManager.GetAvailableMarkup(); 
                //The open markups are markups already included in the map definition.
                openMarkup = markupManager.GetOpenMarkup();

                //remove from the markups found list the opened markups 
                foreach (String name in openMarkup.Keys)
                {
                    // Open layers are taken out of the available list so each layer appears in
                    // only one list.
                    if (availableMarkup.ContainsKey(name))
                    {
                        availableMarkup.Remove(name);
                    }
                }
            }
            catch (MgException exp)
            {
                // The message is appended, so errors from several steps are kept together.
                errorMsg += exp.GetExceptionMessage();
                errorDetail = exp.GetDetails();
            }
            catch (Exception exp)
            {
                errorMsg += exp.Message;
            }
        }

    }
}
