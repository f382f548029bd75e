using System.Data.SQLite;
using System.Text;
using System.Xml;

namespace GalveNix.SdfEditor
{
    /// <summary>
    /// Reads the lookup tables held in a feature source's data file: a table of (ID, Value, Code)
    /// rows gives the &lt;entry&gt;&lt;key/&gt;&lt;value/&gt;&lt;/entry&gt; list its callers read.
    /// </summary>
    public class SdfEditor
    {
        /// <summary>The entries of a lookup table: key is its first column, value its second.</summary>
        public string NfcAllEntriesToXml(string file, string table)
        {
            return Entries(file, "SELECT * FROM \"" + table.Replace("\"", "\"\"") + "\"", 0);
        }

        /// <summary>The entries of lookup table id: key is its code column, value its second column.</summary>
        public string NfcAllEntriesToXmlWithCode(string file, string id, string codeColumn)
        {
            return Entries(file, "SELECT \"" + codeColumn.Replace("\"", "\"\"") + "\", * FROM \"" + id.Replace("\"", "\"\"") + "\"", 1);
        }

        private static string Entries(string file, string sql, int offset)
        {
            var xml = new StringBuilder("<entries>");
            using (var connection = new SQLiteConnection("Data Source=" + file + ";Pooling=False;FailIfMissing=True"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                            xml.Append("<entry><key>").Append(reader[0]).Append("</key><value>")
                               .Append(System.Security.SecurityElement.Escape(reader[offset + 1].ToString())).Append("</value></entry>");
                }
            }
            return xml.Append("</entries>").ToString();
        }
    }
}
