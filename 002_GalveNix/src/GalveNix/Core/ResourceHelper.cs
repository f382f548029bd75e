/*
 * Reads and writes MapGuide resource content as XML, going through the helper's ResourceService. A
 * null resource id yields an empty document.
 */
using System.Text;
using System.Xml;
using OSGeo.MapGuide;

namespace GalveNix.Core
{
    public static class ResourceHelper
    {
        public static XmlDocument GetResourceXml(ZenvivelMgHelper helper, MgResourceIdentifier resourceId)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external entities and DTDs are not fetched while loading.
            doc.XmlResolver = null;
            if (resourceId != null)
            {                
                doc.LoadXml(helper.ResourceService.GetResourceContent(resourceId).ToString());
            }
            return doc;
        }

        public static void SetResourceFromXml(ZenvivelMgHelper helper, MgResourceIdentifier resourceId, XmlDocument doc)
        {
            Encoding enc = new UTF8Encoding();
            // The document is sent as UTF-8 bytes with a text/xml MIME type.
            byte[] bytes = enc.GetBytes(doc.InnerXml);
            MgByteSource byteSource = new MgByteSource(bytes, bytes.Length);
            byteSource.SetMimeType("text/xml");
            helper.ResourceService.SetResource(resourceId, byteSource.GetReader(), null);
        }
    }
}
