/*
 * Calls SQL Server stored procedures through ADO.NET. Callers first add parameters with
 * AddParameter, then call one Execute method. Each Execute method opens a new connection from the
 * DBSQLExpress connection string and builds a StoredProcedure command that carries every parameter
 * gathered so far. The parameters accumulate on the instance, and nothing here clears them between
 * calls.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace CALVETIA.DAL
{
    /// <summary>
    /// Runs one stored procedure of the SQL Server database named by the connection string
    /// DBSQLExpress, with the parameters gathered before the call.
    /// </summary>
    public class DBSQLExpress
    {
        private readonly List<SqlParameter> _parameters = new List<SqlParameter>();

        /// <summary>
        /// Returns the live list, not a copy, so anything a caller adds or removes here goes into
        /// the next command built.
        /// </summary>
        public List<SqlParameter> Parameters
        {
            get { return _parameters; }
        }

        public void AddParameter(string name, object value)
        {
            // SqlParameter infers the SQL type from the value's .NET type; a null value leaves the
            // parameter unset, so the procedure treats it as not supplied, while DBNull.Value
            // sends SQL NULL.
            _parameters.Add(new SqlParameter(name, value));
        }

        private SqlCommand Command(string procedure, SqlConnection connection)
        {
            var command = new SqlCommand(procedure, connection) { CommandType = CommandType.StoredProcedure };
            command.Parameters.AddRange(_parameters.ToArray());
            return command;
        }

        private static SqlConnection Connection()
        {
            // If the config file has no DBSQLExpress entry, the indexer gives null and this line
            // throws NullReferenceException before any connection is made.
            var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DBSQLExpress"].ConnectionString);
            connection.Open();
            return connection;
        }

        public int ExecuteNonQuery(string procedure)
        {
            using (var connection = Connection())
            using (var command = Command(procedure, connection))
                return command.ExecuteNonQuery();
        }

        public object ExecuteScalar(string procedure)
        {
            using (var connection = Connection())
            using (var command = Command(procedure, connection))
                return command.ExecuteScalar();
        }

        /// <summary>The reader closes its connection when it is closed.</summary>
        public IDataReader ExecuteReader(string procedure)
        {
            return Command(procedure, Connection()).ExecuteReader(CommandBehavior.CloseConnection);
        }

        public DataSet ExecuteDataSet(string procedure)
        {
            var dataSet = new DataSet();
            using (var connection = Connection())
            using (var command = Command(procedure, connection))
            using (var adapter = new SqlDataAdapter(command))
                adapter.Fill(dataSet);
            // Each result set the procedure returns becomes one table of the DataSet, named Table,
            // Table1 and so on.
            return dataSet;
        }
    }
}
