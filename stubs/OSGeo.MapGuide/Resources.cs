// Map server stand-in: resource identifiers and the resource service over the repository folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace OSGeo.MapGuide
{
    public class MgResourceIdentifier : IDisposable
    {
        private readonly string _id;
        private readonly string _repositoryType, _repositoryName, _path, _name, _type;

        public MgResourceIdentifier(string resource)
        {
            _id = resource ?? throw new MgInvalidArgumentException("Resource id is null");
            string rest;
            if (resource.StartsWith("Library://")) { _repositoryType = "Library"; rest = resource.Substring("Library://".Length); }
            else if (resource.StartsWith("Session:"))
            {
                _repositoryType = "Session";
                int sep = resource.IndexOf("//", StringComparison.Ordinal);
                if (sep < 0) throw new MgInvalidArgumentException("Invalid resource id: " + resource);
                _repositoryName = resource.Substring("Session:".Length, sep - "Session:".Length);
                rest = resource.Substring(sep + 2);
            }
            else throw new MgInvalidArgumentException("Invalid resource id: " + resource);
            if (rest.EndsWith("/") || rest.Length == 0)
            {
                string folder = rest.TrimEnd('/');
                int slash = folder.LastIndexOf('/');
                _path = slash < 0 ? "" : folder.Substring(0, slash);
                _name = slash < 0 ? folder : folder.Substring(slash + 1);
                _type = "Folder";
            }
            else
            {
                int slash = rest.LastIndexOf('/');
                _path = slash < 0 ? "" : rest.Substring(0, slash);
                string file = slash < 0 ? rest : rest.Substring(slash + 1);
                int dot = file.LastIndexOf('.');
                if (dot < 0) throw new MgInvalidArgumentException("Invalid resource id: " + resource);
                _name = file.Substring(0, dot);
                _type = file.Substring(dot + 1);
            }
        }

        public string Path { get { return _path; } }
        public string GetName() { return _name; }
        public string Name { get { return _name; } }
        internal bool IsFolder { get { return _type == "Folder"; } }
        public override string ToString() { return _id; }
        public void Dispose() { }

        /// <summary>The file of a resource's content, or the folder of a folder resource.</summary>
        internal string ContentFile
        {
            get
            {
                string root = _repositoryType == "Library"
                    ? System.IO.Path.Combine(Server.Repository, "Library")
                    : Server.SessionFolder(_repositoryName);
                string folder = _path.Length == 0 ? root : System.IO.Path.Combine(root, _path);
                return IsFolder ? System.IO.Path.Combine(folder, _name) : System.IO.Path.Combine(folder, _name + "." + _type);
            }
        }

        /// <summary>The folder that holds the resource's data files.</summary>
        internal string DataFolder { get { return ContentFile + "_DATA"; } }
    }

    public class MgResourceService : MgService
    {
        internal MgResourceService(string sessionId) : base(sessionId) { }

        public bool ResourceExists(MgResourceIdentifier resource)
        {
            return resource.IsFolder ? Directory.Exists(resource.ContentFile) : File.Exists(resource.ContentFile);
        }

        public MgByteReader GetResourceContent(MgResourceIdentifier resource)
        {
            if (resource.IsFolder || !File.Exists(resource.ContentFile))
                throw new MgResourceNotFoundException("Resource was not found: " + resource);
            return new MgByteReader(File.ReadAllBytes(resource.ContentFile), MgMimeType.Xml);
        }

        public void SetResource(MgResourceIdentifier resource, MgByteReader content, MgByteReader header)
        {
            // The header argument is ignored, so no permissions or metadata are stored. Content is
            // only checked for being well-formed XML. The real resource service applies the header
            // and validates content against the resource type's XML schema.
            if (resource.IsFolder) { Directory.CreateDirectory(resource.ContentFile); return; }
            if (content == null)
            {
                if (!File.Exists(resource.ContentFile)) throw new MgInvalidArgumentException("New resource needs content: " + resource);
                return;
            }
            string xml = content.ToString();
            var document = new XmlDocument();
            try { document.LoadXml(xml); }
            catch (XmlException e) { throw new MgInvalidArgumentException("Resource content is not XML: " + e.Message); }
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(resource.ContentFile));
            File.WriteAllText(resource.ContentFile, xml, new UTF8Encoding(false));
        }

        public void DeleteResource(MgResourceIdentifier resource)
        {
            if (!ResourceExists(resource)) throw new MgResourceNotFoundException("Resource was not found: " + resource);
            if (resource.IsFolder) { Directory.Delete(resource.ContentFile, true); return; }
            File.Delete(resource.ContentFile);
            if (Directory.Exists(resource.DataFolder)) Directory.Delete(resource.DataFolder, true);
        }

        /// <summary>Lists the resources of a folder down to the given depth (-1: all) as a ResourceList document.</summary>
        public MgByteReader EnumerateResources(MgResourceIdentifier resource, int depth, string type)
        {
            if (!resource.IsFolder || !Directory.Exists(resource.ContentFile))
                throw new MgResourceNotFoundException("Resource was not found: " + resource);
            string prefix = resource.ToString().TrimEnd('/') + "/";
            // Each entry carries only its ResourceId. The real ResourceList also gives depth,
            // owner, creation and modification dates and header details for each document and
            // folder.
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><ResourceList>");
            Enumerate(resource.ContentFile, prefix, depth, type ?? "", xml);
            xml.Append("</ResourceList>");
            return new MgByteReader(xml.ToString(), MgMimeType.Xml);
        }

        private static void Enumerate(string folder, string prefix, int depth, string type, StringBuilder xml)
        {
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f))
            {
                string name = System.IO.Path.GetFileName(file);
                if (type.Length > 0 && !name.EndsWith("." + type)) continue;
                xml.Append("<ResourceDocument><ResourceId>").Append(System.Security.SecurityElement.Escape(prefix + name)).Append("</ResourceId></ResourceDocument>");
            }
            if (depth == 0) return;
            foreach (string sub in Directory.GetDirectories(folder).OrderBy(f => f))
            {
                string name = System.IO.Path.GetFileName(sub);
                if (name.EndsWith("_DATA")) continue;
                if (type.Length == 0 || type == "Folder")
                    xml.Append("<ResourceFolder><ResourceId>").Append(System.Security.SecurityElement.Escape(prefix + name + "/")).Append("</ResourceId></ResourceFolder>");
                if (depth != 1) Enumerate(sub, prefix + name + "/", depth - 1, type, xml);
            }
        }

        public MgByteReader GetResourceData(MgResourceIdentifier resource, string dataName)
        {
            string file = System.IO.Path.Combine(resource.DataFolder, dataName);
            if (!File.Exists(file)) throw new MgResourceNotFoundException("Resource data was not found: " + resource + " " + dataName);
            return new MgByteReader(File.ReadAllBytes(file), MgMimeType.Binary);
        }
    }
}
