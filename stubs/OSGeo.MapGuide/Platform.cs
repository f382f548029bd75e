// Stand-in for the OSGeo.MapGuide .NET API of a map server, which no registry serves. A map server
// is a host program and is not rebuilt here: this holds only the members the web site calls, doing
// the work on a repository folder (resources as XML files, resource data beside them), SQLite feature
// data (geometry as WKB through NetTopologySuite) and sessions as folders. No rendering or plotting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace OSGeo.MapGuide
{
    /// <summary>Initialises the web tier from its webconfig.ini, which names the repository folder and the site's users.</summary>
    public static class MapGuideApi
    {
        public static void MgInitializeWebTier(string configFile)
        {
            Server.Initialize(configFile);
        }
    }

    internal static class Server
    {
        private static string _repository;
        private static Dictionary<string, string> _users = new Dictionary<string, string>();

        internal static string Repository
        {
            get
            {
                if (_repository == null) throw new MgException("The web tier is not initialized.");
                return _repository;
            }
        }

        internal static string LocalPath(string path)
        {
            return path.Replace('\\', '/');
        }

        internal static void Initialize(string configFile)
        {
            string file = Path.GetFullPath(LocalPath(configFile));
            if (!File.Exists(file)) throw new MgException("Configuration file not found: " + configFile);
            string section = "";
            string repository = null;
            var users = new Dictionary<string, string>();
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#")) continue;
                if (line.StartsWith("[")) { section = line.Trim('[', ']'); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                string key = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1).Trim();
                if (section == "GeneralProperties" && key == "RepositoryPath")
                    repository = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), LocalPath(value)));
                else if (section == "SiteUsers")
                    users[key] = value;
            }
            if (repository == null) throw new MgException("RepositoryPath is not set in " + configFile);
            Directory.CreateDirectory(repository);
            _repository = repository;
            _users = users;
        }

        internal static void Authenticate(string user, string password)
        {
            string expected;
            // A null or missing password counts as the empty string. Comparison is exact and
            // case-sensitive against the table loaded by Initialize. The real site server checks
            // credentials against its own user store.
            if (user == null || !_users.TryGetValue(user, out expected) || expected != (password ?? ""))
                throw new MgAuthenticationFailedException("Authentication failed.");
        }

        internal static string SessionFolder(string sessionId)
        {
            return Path.Combine(Repository, "Session", sessionId);
        }
    }

    public class MgUserInformation : IDisposable
    {
        internal string UserName, Password, SessionId;

        public MgUserInformation(string sessionId) { SessionId = sessionId; }
        public MgUserInformation(string userName, string password) { UserName = userName; Password = password; }

        /// <summary>
        /// The body is empty here, so there is nothing to release. The real API's Dispose frees the
        /// native object behind the managed wrapper.
        /// </summary>
        public void Dispose() { }
    }

    public class MgSite
    {
        private MgUserInformation _user;

        public void Open(MgUserInformation userInformation)
        {
            if (userInformation.SessionId != null)
            {
                if (!Directory.Exists(Server.SessionFolder(userInformation.SessionId)))
                    throw new MgSessionExpiredException("Session has expired or is invalid: " + userInformation.SessionId);
            }
            else Server.Authenticate(userInformation.UserName, userInformation.Password);
            _user = userInformation;
        }

        public string CreateSession()
        {
            if (_user == null) throw new MgException("The site is not open.");
            string id = Guid.NewGuid().ToString() + "_en";
            Directory.CreateDirectory(Server.SessionFolder(id));
            return id;
        }

        public void Close() { _user = null; }
    }

    public class MgSiteConnection : IDisposable
    {
        private MgUserInformation _user;
        private MgSite _site;

        public void Open(MgUserInformation userInformation)
        {
            _site = new MgSite();
            _site.Open(userInformation);
            _user = userInformation;
        }

        public MgSite GetSite() { return _site; }

        public MgService CreateService(int serviceType)
        {
            if (_user == null) throw new MgException("The site connection is not open.");
            // Only the resource and feature services exist in this stub; any other type throws
            // MgInvalidArgumentException. The real site connection also creates drawing, mapping,
            // rendering, tile and other services.
            switch (serviceType)
            {
                case MgServiceType.ResourceService: return new MgResourceService(_user.SessionId);
                case MgServiceType.FeatureService: return new MgFeatureService(_user.SessionId);
                default: throw new MgInvalidArgumentException("Service type not available: " + serviceType);
            }
        }

        public void Dispose() { }
    }

    public abstract class MgService : IDisposable
    {
        internal readonly string SessionId;
        internal MgService(string sessionId) { SessionId = sessionId; }
        public void Dispose() { }
    }

    public class MgServiceType
    {
        public const int ResourceService = 0;
        public const int FeatureService = 2;
    }

    public class MgException : Exception
    {
        public MgException(string message) : base(message) { }
        public MgException(string message, Exception inner) : base(message, inner) { }
        public string GetExceptionMessage() { return Message; }
        public string GetDetails() { return Message; }
        public string GetStackTrace() { return StackTrace ?? ""; }
    }

    public class MgResourceNotFoundException : MgException { public MgResourceNotFoundException(string m) : base(m) { } }
    public class MgObjectNotFoundException : MgException { public MgObjectNotFoundException(string m) : base(m) { } }
    public class MgInvalidArgumentException : MgException { public MgInvalidArgumentException(string m) : base(m) { } }
    public class MgAuthenticationFailedException : MgException { public MgAuthenticationFailedException(string m) : base(m) { } }
    public class MgSessionExpiredException : MgException { public MgSessionExpiredException(string m) : base(m) { } }
    public class MgDuplicateObjectException : MgException { public MgDuplicateObjectException(string m) : base(m) { } }
    public class MgFdoException : MgException { public MgFdoException(string m, Exception inner) : base(m, inner) { } }

    /// <summary>Byte content with its mime type.</summary>
    public class MgByteReader : IDisposable
    {
        internal readonly byte[] Bytes;
        private readonly string _mimeType;
        private int _position;

        internal MgByteReader(byte[] bytes, string mimeType) { Bytes = bytes; _mimeType = mimeType; }
        public MgByteReader(string content, string mimeType) : this(Encoding.UTF8.GetBytes(content), mimeType) { }

        public string GetMimeType() { return _mimeType; }

        public int Read(byte[] buffer, int length)
        {
            int n = Math.Min(length, Bytes.Length - _position);
            Array.Copy(Bytes, _position, buffer, 0, n);
            _position += n;
            return n;
        }

        public override string ToString()
        {
            string text = Encoding.UTF8.GetString(Bytes);
            return text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
        }

        public void Dispose() { }
    }

    public class MgByteSource : IDisposable
    {
        private readonly byte[] _bytes;
        private string _mimeType = MgMimeType.Binary;

        public MgByteSource(byte[] buffer, int length)
        {
            _bytes = new byte[Math.Min(length, buffer.Length)];
            Array.Copy(buffer, _bytes, _bytes.Length);
        }

        public void SetMimeType(string mimeType) { _mimeType = mimeType; }
        public MgByteReader GetReader() { return new MgByteReader(_bytes, _mimeType); }
        public void Dispose() { }
    }

    /// <summary>
    /// The class is internal here, so web site code cannot name these constants. The real API
    /// exposes MgMimeType publicly, with these same strings.
    /// </summary>
    internal static class MgMimeType
    {
        public const string Xml = "text/xml";
        public const string Binary = "application/octet-stream";
        public const string Agf = "application/agf";
    }

    public class MgStringCollection : MgCollection<string>
    {
        public bool Contains(string value) { return Items.Contains(value); }
    }

    /// <summary>Localized strings: key=value lines in a file named after the locale, in the folder set by SetLocalizedFilesPath.</summary>
    public class MgLocalizer
    {
        private static string _path;
        private static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>
        {
            { "THOUSANDSEPARATOR", "," }, { "DECIMALSEPARATOR", "." }
        };

        public static void SetLocalizedFilesPath(string path) { _path = path; }

        public static string GetString(string id, string locale)
        {
            if (_path != null)
            {
                string file = Path.Combine(Server.LocalPath(_path), locale ?? "en");
                if (File.Exists(file))
                    foreach (string line in File.ReadAllLines(file))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0 && line.Substring(0, eq).Trim() == id) return line.Substring(eq + 1).Trim();
                    }
            }
            string value;
            return Defaults.TryGetValue(id, out value) ? value : id;
        }
    }
}
