using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using OSGeo.MapGuide;

namespace GalveNix.Extensions.ProjectManager
{
    public partial class GetSdfFile : System.Web.UI.Page
    {
        public String LayerDefinition
        {
            get;
            set;
        }

        public int LayerId
        {
            get;
            set;
        }

        public String LayoutId
        {
            get;
            set;
        }

        public String MapName
        {
            get;
            set;
        }

        public String SessionId
        {
            get;
            set;
        }
        /// <summary>
        /// Streams a layer's SDF file as a download, using the layer definition given in the
        /// request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            //Use the request parameters to set the page parameters
            SessionId = Request["session"];

            MapName = Request["map"];
            LayoutId = Request["layout"];

            // When layerId is present, the layer definition is cleared, and the layer at that index
            // of the map gives the feature source.
            if (Request["layerId"] != null)
            {
                this.LayerDefinition = String.Empty;
                this.LayerId = Convert.ToInt32(Request["layerId"]);
            }
            else
            {
                this.LayerId = 0;
                this.LayerDefinition = Request["layerDefinition"];
            }
                //initialize MapGuide API
            utilityfunctions.InitializeWebTiers();
            MgUserInformation userInfo = new MgUserInformation(SessionId);
            MgSiteConnection conn = new MgSiteConnection();

            conn.Open(userInfo);

            MgResourceService resourceService = (MgResourceService)conn.CreateService(MgServiceType.ResourceService);
            MgFeatureService featureService = (MgFeatureService)conn.CreateService(MgServiceType.FeatureService);
            MgMap map = new MgMap();
            MgResourceIdentifier featureSourceId = null;
            
            //Initialize the map with the desired map 
            map.Open(resourceService, MapName);

            if (!string.IsNullOrEmpty(LayerDefinition))
            {
                //Get the layer feature source using the specified layerDefinition resource string
                MgLayer layer = new MgLayer(new MgResourceIdentifier(LayerDefinition), resourceService);
                featureSourceId = new MgResourceIdentifier(layer.GetFeatureSourceId());
            }
            else
            {
                featureSourceId = new MgResourceIdentifier(map.GetLayers().GetItem(LayerId).GetFeatureSourceId());
            }

            if (featureSourceId != null)
            {
                if (resourceService.ResourceExists(featureSourceId))
                {
                    // The resource data name is taken to be the feature source name plus ".sdf".
                    string sdfFileName = string.Format("{0}.sdf", featureSourceId.GetName());
                    MgByteReader fileReader = resourceService.GetResourceData(featureSourceId, sdfFileName);

                    //Setup the buffers, streams, and retrieval variables
                    byte[] readBuffer = new byte[2048];
                    int readLen = 0;

                    //This is necessary to ensure that no other information
                    //is sent to the browser aside from the file download.
                    Response.Clear();
                    Response.ClearHeaders();

                    //Set the return type information
                    Response.ContentType = fileReader.GetMimeType();
                     // The file name is URL-encoded and '+' is replaced with '_', so spaces become
                     // underscores in the offered name.
                     Response.AddHeader("Content-Disposition", string.Format("attachment; filename={0}", System.Web.HttpUtility.UrlEncode(sdfFileName).Replace('+', '_')));



                    //This loop will retrieve a buffer from the reader and output it to
                    //the response buffer.  This will repeat until nothing more is read,
                    //which is the end of the stream or, in this case, file.
                    readLen = fileReader.Read(readBuffer, readBuffer.Length);
                    // The file is sent in 2048-byte chunks and flushed after each one, so the
                    // whole file is never held in memory.
                    while (readLen > 0)
                    {
                        Response.OutputStream.Write(readBuffer, 0, readLen);
                        readLen = fileReader.Read(readBuffer, readBuffer.Length);

                        Response.Flush();
                    }

                    //Final response to indicate the end of the file stream.
                    Response.Flush();

                    //Release the reader resource; Response.End below throws
                    //ThreadAbortException, so nothing after it runs.
                    fileReader.Dispose();

                    //This is required to indicate to the browser that the byte stream is
                    //done so that it can initiate the presentation or download dialog.
                    Response.End();
                }
            }
        }
    }
}
