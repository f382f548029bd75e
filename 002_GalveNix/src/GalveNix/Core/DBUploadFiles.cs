using System;
using System.Data;
using System.IO;

using System.Data.SQLite;
using System.Configuration;

namespace GalveNix.Core
{
    /// <summary>
    /// Provides file uploading methods for a specific project
    /// This class uses System.Data.SQLite working with the application's project database 
    /// </summary>
    public class DBUploadFiles
    {
        private SQLiteConnection _conn;

        /// <summary>
        /// Placeholder filled with the database path in the constructor.
        /// </summary>
        private string _connectionString = @"data source=""{0}""";
        private string _spatialFolder = ConfigurationManager.AppSettings["SpatialDataFolder"];
        private string _SQLiteFolder = ConfigurationManager.AppSettings["SQLiteFolder"];

        /// <summary>
        /// Initializes a new instance of the DBUploadFiles class
        /// </summary>
        /// <param name="projectName">Project name</param>
        public DBUploadFiles(string projectName)
        {
            // Plain concatenation, so the SQLiteFolder setting must end with a path separator. For
            // example, "C:\db\" and "proj" give "C:\db\proj.db3".
            var projectFilePath = _SQLiteFolder + projectName + ".db3";
            if (!System.IO.File.Exists(projectFilePath))
            {
                throw new SQLiteException(string.Format(@"Database ""{0}"" not found", projectName));
            }

            _connectionString = string.Format(_connectionString, projectFilePath);
            _conn = new SQLiteConnection();
            _conn.ConnectionString = _connectionString;
            // The connection stays open for the object's lifetime and is released only by the
            // finalizer.
            _conn.Open();
        }

        /// <summary>
        /// Destructs this instance
        /// </summary>
        ~DBUploadFiles()
        {
            if (_conn != null)
            {
                _conn.Dispose();
            }
        }

        /// <summary>
        /// Gets feature empty file id
        /// </summary>
        /// <param name="featureSource">Feature source node id</param>
        /// <param name="insertIfNotExists">Insert new record if FeatureSource not exists</param>
        /// <returns>LkpFeatureSourceID of a FeatureSource if found, zero otherwise</returns>
        public long GetFeatureSourceId(string featureSource, bool insertIfNotExists)
        {
            // Returns feature id if feature source already exists
            long result = 0;
            using (var command = _conn.CreateCommand())
            {
                command.CommandText = "SELECT Id FROM lkpFeatureSource WHERE FeatureSource = @FeatureSource";
                SQLiteParameter pFeatureSource = new SQLiteParameter("@FeatureSource", featureSource);
                command.Parameters.Add(pFeatureSource);
                using (SQLiteDataReader rdr = command.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        result = (long)rdr["Id"];
                    }
                }
            }

            if (result != 0 || !insertIfNotExists)
            {
                return result;
            }

            using (var command = _conn.CreateCommand())
            {
                command.CommandText = "INSERT INTO lkpFeatureSource(FeatureSource) VALUES(@FeatureSource)";
                SQLiteParameter pFeatureSource = new SQLiteParameter("@FeatureSource", featureSource);
                command.Parameters.Add(pFeatureSource);
                command.ExecuteNonQuery();

                // Recursion
                result = GetFeatureSourceId(featureSource, insertIfNotExists);
            }

            return result;
        }

        /// <summary>
        /// Adds a new file to database
        /// </summary>
        /// <param name="fileName">Posted file name</param>
        /// <param name="description">File's description</param>
        /// <param name="mapName">Current map name</param>
        /// <param name="featureSource">Feature source node</param>
        /// <param name="uid">Feature id</param>
        /// <returns>True if query executed successfully</returns>
        public bool AddFile(string fileName, string description, string mapName, string featureSource, long uid)
        {
            bool result = false;
            // The transaction covers the feature-source insert done by GetFeatureSourceId as well
            // as the file row, so a failure rolls back both. Only SQLiteException is caught; other
            // errors propagate.
            using (SQLiteTransaction transaction = _conn.BeginTransaction())
            {
                try
                {
                    using (var command = _conn.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO tblFiles(FeatureSourceId, FeatureId, MapName, FileName, Description) VALUES(@FeatureSourceId, @FeatureId, @MapName, @FileName, @Description)";
                        SQLiteParameter pFeatureSourceId = new SQLiteParameter("@FeatureSourceId", GetFeatureSourceId(featureSource, true));
                        SQLiteParameter pFeatureId = new SQLiteParameter("@FeatureId", uid);
                        SQLiteParameter pMapName = new SQLiteParameter("@MapName", mapName);
                        SQLiteParameter pFileName = new SQLiteParameter("@FileName", fileName);
                        SQLiteParameter pDescription = new SQLiteParameter("@Description", description);

                        command.Parameters.AddRange(new[] { pFeatureSourceId, pFeatureId, pMapName, pFileName, pDescription });
                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                    result = true;
                }
                catch (SQLiteException)
                {
                    transaction.Rollback();
                }
            }

            return result;
        }

        /// <summary>
        /// Updates fle's description field
        /// </summary>
        /// <param name="id">File's id</param>
        /// <param name="description">New description</param>
        /// <returns>True if query executed successfully</returns>
        public bool UpdateFile(long id, string description)
        {
            using (var command = _conn.CreateCommand())
            {
                command.CommandText = "UPDATE tblFiles SET Description=@Description WHERE Id=@Id";
                SQLiteParameter pId = new SQLiteParameter("@Id", id);
                SQLiteParameter pDescription = new SQLiteParameter("@Description", description);
                command.Parameters.Add(pId);
                command.Parameters.Add(pDescription);

                return (command.ExecuteNonQuery() > 0);
            }
        }

        /// <summary>
        /// Checks if the given file exists in database or not
        /// </summary>
        /// <param name="fileName">File name to look for (including extension)</param>
        /// <param name="featureSource">Feature source node</param>
        /// <param name="uid">Feature id</param>
        /// <returns>True if file already exists in database, false otherwise</returns>
        public bool IsExists(string fileName, string featureSource, long uid)
        {
            bool result = false;
            using (var command = _conn.CreateCommand())
            {
                command.CommandText = "SELECT Id FROM tblFiles WHERE FeatureSourceId = @FeatureSourceId AND FeatureId = @FeatureId AND FileName=@FileName";
                // Called with insert enabled, so merely checking for a file can create a
                // feature-source row.
                SQLiteParameter pFeatureSourceId = new SQLiteParameter("@FeatureSourceId", GetFeatureSourceId(featureSource, true));
                SQLiteParameter pFeatureId = new SQLiteParameter("@FeatureId", uid);
                SQLiteParameter pFileName = new SQLiteParameter("@FileName", fileName);
                command.Parameters.AddRange(new[] { pFeatureSourceId, pFeatureId, pFileName });

                SQLiteDataReader rdr = command.ExecuteReader();
                while (rdr.Read())
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes a file based on given Id
        /// </summary>
        /// <param name="id">File Id</param>
        /// <returns>File name from database if delete succeeded or empty string otherwise</returns>
        public string DeleteFile(long id)
        {
            // Returns an empty string when the Id does not exist; the delete still runs and
            // removes nothing.
            string result = string.Empty;
            using (var command = this._conn.CreateCommand())
            {
                command.CommandText = "SELECT FileName FROM tblFiles WHERE Id=@Id";
                SQLiteParameter pId = new SQLiteParameter("@Id", id);
                command.Parameters.Add(pId);
                var rdr = command.ExecuteReader();
                while (rdr.Read())
                {
                    result = (string)rdr["FileName"];
                }
                rdr.Close();
            }

            // Delete data
            using (var command = this._conn.CreateCommand())
            {
                command.CommandText = "DELETE FROM tblFiles WHERE Id=@Id";
                SQLiteParameter pId = new SQLiteParameter("@Id", id);
                command.Parameters.Add(pId);
                command.ExecuteNonQuery();
            }

            return result;
        }

        /// <summary>
        /// Gets all file for given feature source and feature id
        /// </summary>
        /// <param name="featureSource">Feature source node</param>
        /// <param name="uid">Feature id</param>
        /// <returns>Data reader of query results</returns>
        public IDataReader GetFiles(string featureSource, long uid)
        {
            using (SQLiteCommand command = this._conn.CreateCommand())
            {
                command.CommandText = "SELECT Id, MapName, FileName, Description, UploadDate FROM tblFiles WHERE FeatureSourceId = @FeatureSourceId AND FeatureId = @FeatureId";
                SQLiteParameter pFeatureSourceId = new SQLiteParameter("@FeatureSourceId", GetFeatureSourceId(featureSource, false));
                SQLiteParameter pFeatureId = new SQLiteParameter("@FeatureId", uid);
                command.Parameters.AddRange(new[] { pFeatureSourceId, pFeatureId });

                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Gets the last inserted Id
        /// </summary>
        /// <returns>Long type result</returns>
        public Int64 GetLastInsertedId()
        {
            using (var command = this._conn.CreateCommand())
            {
                command.CommandText = "SELECT last_insert_rowid()";
                // Returns the rowid of the last insert made on this connection.
                return (Int64)command.ExecuteScalar();
            }
        }
    }
}
