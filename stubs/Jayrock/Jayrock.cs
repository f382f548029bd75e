// Stand-in for the Jayrock JSON-RPC library, which no registry serves: only what the site calls.
// The site's services derive from JsonRpcHandler but expose no JSON-RPC method (they are served as
// ASMX script services), and serialise with JsonConvert.ExportToString, handed on to Newtonsoft.Json.
namespace Jayrock.JsonRpc.Web
{
    /// <summary>Base class of a JSON-RPC service; no JSON-RPC dispatch is used by the site.</summary>
    public abstract class JsonRpcHandler
    {
    }
}

namespace Jayrock.Json.Conversion
{
    public static class JsonConvert
    {
        /// <summary>The object as JSON text.</summary>
        public static string ExportToString(object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }
    }
}
