/*
 * DBUploadFiles keeps per-project file attachment records in a SQLite database. Each instance
 * opens one connection in its constructor, and every method runs its commands on that connection.
 * Rows in tblFiles are keyed by a feature source id and a feature id. Feature source names become
 * numeric ids through the lkpFeatureSource lookup table, which AddFile and IsExists fill in on
 * demand. The connection stays open for the object's lifetime, so transactions and
 * last_insert_rowid all refer to this one connection.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Configuration;

namespace CALVETIA.Core {
    public class DBUploadFiles {
        private SQLiteConnection _conn;
        /// <summary>
        /// Template whose {0} the constructor replaces with the database path. The quotes keep a
        /// path with spaces or semicolons intact in the connection string.
        /// </summary>
        private string _connectionString = "data source=\"{0}\"";
        private string _spatialFolder = ConfigurationManager.AppSettings["SpatialDataFolder"];
        /// <summary>
        /// Prefixed straight onto the project name with no separator added, so the setting must end
        /// in one: "db/" and "site" give "db/site.db3".
        /// </summary>
        private string _SQLiteFolder = ConfigurationManager.AppSettings["SQLiteFolder"];
        public DBUploadFiles (string projectName) {
            string prjFile = _SQLiteFolder + projectName + ".db3";
            // A missing file throws before any connection is made. Opening a missing SQLite file
            // would otherwise create a new empty database at that path.
            if (!File.Exists(prjFile)) {
                throw new SQLiteException(string.Format("Database \"{0}\" not found", projectName));
            }

            _connectionString = string.Format(_connectionString, prjFile);
            _conn = new SQLiteConnection();
            _conn.ConnectionString = _connectionString;
            // Opened once and left open, and every method below runs its commands on this
            // connection.
            _conn.Open();
        }

        /// <summary>
        /// Runs in a transaction on the shared connection. SQLite transactions cover the whole
        /// connection, so a lookup row inserted by GetFeatureSourceId is rolled back together with
        /// the file row on a SQLiteException. Returns true only after the commit. Exceptions of any
        /// other type are not caught and reach the caller.
        /// </summary>
        public bool AddFile(string fileName, string description, string mapName, string featureSource, long uid) {
            bool ret = false;
            SQLiteTransaction transaction = _conn.BeginTransaction();

            try {
                using (SQLiteCommand cmd = _conn.CreateCommand()) {
                    cmd.CommandText = "INSERT INTO tblFiles(FeatureSourceId, FeatureId, MapName, FileName, Description) VALUES(@FeatureSourceId, @FeatureId, @MapName, @FileName, @Description)";
                    SQLiteParameter parFeatureSourceId = new SQLiteParameter("@FeatureSourceId", GetFeatureSourceId(featureSource, true));
                    SQLiteParameter parFID = new SQLiteParameter("@FeatureId", uid);
                    SQLiteParameter parMapName = new SQLiteParameter("@MapName", mapName);
                    SQLiteParameter parFileName = new SQLiteParameter("@FileName", fileName);
                    SQLiteParameter parDescription = new SQLiteParameter("@Description", description);
                    cmd.Parameters.AddRange(new SQLiteParameter[] { parFeatureSourceId, parFID, parMapName, parFileName, parDescription });
                    cmd.ExecuteNonQuery();
                }
                transaction.Commit();
                ret = true;
            } catch (SQLiteException) {
                transaction.Rollback();
            } finally {
                if (transaction != null) {
                    transaction.Dispose();
                }
            }

            return ret;
        }

        /// <summary>
        /// Reads the file name first, then deletes the row whatever the read found. Returns the
        /// stored name, or the empty string when no row has that Id.
        /// </summary>
        public string DeleteFile(long id) {
            string ret = string.Empty;
            using (SQLiteCommand cmd = _conn.CreateCommand()) {
                cmd.CommandText = "SELECT FileName FROM tblFiles WHERE Id=@Id";
                SQLiteParameter parfID = new SQLiteParameter("@Id", id);
                cmd.Parameters.Add(parfID);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read()) {
                    // The cast expects FileName to be non-NULL, because a DBNull value would throw
                    // InvalidCastException.
                    ret = (string)reader["FileName"];
                }
                reader.Close();
            }

            using (SQLiteCommand cmd = _conn.CreateCommand()) {
                cmd.CommandText = "DELETE FROM tblFiles WHERE Id=@Id";
                SQLiteParameter parfID = new SQLiteParameter("@Id", id);
                cmd.Parameters.Add(parfID);
                cmd.ExecuteNonQuery();
            }
            return ret;
        }

        /// <summary>
        /// The only place the connection is disposed. It runs when the garbage collector finalizes
        /// the instance.
        /// </summary>
        ~DBUploadFiles() {
            if (_conn != null) {
                _conn.Dispose();
            }
        }

        /// <summary>
        /// Returns 0 to mean "not found", relying on generated SQLite row ids starting at 1. For an
        /// unseen name with insertIfNotExists true, the first pass finds 0, inserts the name, and
        /// the recursive second pass reads the new row's Id, such as 4.
        /// </summary>
        public long GetFeatureSourceId(string featureSource, bool insertIfNotExists) {
            long ret = 0;

            using (SQLiteCommand cmd = _conn.CreateCommand()) {
                cmd.CommandText = "SELECT Id FROM lkpFeatureSource WHERE FeatureSource = @FeatureSource";
                SQLiteParameter parFeatureSource = new SQLiteParameter("@FeatureSource", featureSource);
                cmd.Parameters.Add(parFeatureSource);
                using (SQLiteDataReader reader = cmd.ExecuteReader()) {
                    if (reader.Read()) {
                        // SQLite integers come back as Int64, hence the long cast.
                        ret = (long)reader["Id"];
                    }
                }
            }

            if (ret != 0 || !insertIfNotExists) {
                return ret;
            }

            using (SQLiteCommand cmd = _conn.CreateCommand()) {
                cmd.CommandText = "INSERT INTO lkpFeatureSource(FeatureSource) VALUES(@FeatureSource)";
                SQLiteParameter parFeatureSource = new SQLiteParameter("@FeatureSource", featureSource);
                cmd.Parameters.Add(parFeatureSource);
                cmd.ExecuteNonQuery();

                return GetFeatureSourceId(featureSource, insertIfNotExists);
            }
        }

        /// <summary>
        /// Looks the source up without inserting, so an unknown name yields Id 0 and matches only
        /// rows stored under FeatureSourceId 0. The open reader is handed to the caller, who has to
        /// close it.
        /// </summary>
        public IDataReader GetFiles(string featureSource, long uid) {
            using (SQLiteCommand cmd = _conn.CreateCommand()) {
                cmd.CommandText = "SELECT Id, MapName, FileName, Description, UploadDate FROM tblFiles WHERE FeatureSourceId = @FeatureSourceId AND FeatureId = @FeatureId";
                SQLiteParameter parFeatureSourceId = new SQLiteParameter("@FeatureSourceId", GetFeatureSourceId(featureSource, false));
                SQLiteParameter parFID = new SQLiteParameter("@FeatureId", uid);
                cmd.Parameters.AddRange(new SQLiteParameter[] { parFeatureSourceId, parFID });
                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// last_insert_rowid is per connection, so this reports the latest insert made through this
        /// instance. After AddFile it is the new tblFiles row, because any lookup insert ran before
        /// that row was inserted.
        /// </summary>
        public long GetLastInsertedId() {
            using (SQLiteCommand cmd = _conn.CreateCommand()) {
                cmd.CommandText = "SELECT last_insert_rowid()";
                return (long)cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Passes true to GetFeatureSourceId, so checking for a file can add the feature source
        /// name to lkpFeatureSource as a side effect. Any matching row makes the result true.
        /// </summary>
        public bool IsExists(string fileName, string featureSource, long uid) {
            bool ret = false;
            using (SQLiteCommand cmd = _conn.CreateCommand()) {
                cmd.CommandText = "SELECT Id FROM tblFiles WHERE FeatureSourceId = @FeatureSourceId AND FeatureId = @FeatureId AND FileName=@FileName";
                SQLiteParameter parFeatureSourceId = new SQLiteParameter("@FeatureSourceId", GetFeatureSourceId(featureSource, true));
                SQLiteParameter parFID = new SQLiteParameter("@FeatureId", uid);
                SQLiteParameter parFileName = new SQLiteParameter("@FileName", fileName);
                cmd.Parameters.AddRange(new SQLiteParameter[] { parFeatureSourceId, parFID, parFileName });
                using (SQLiteDataReader reader = cmd.ExecuteReader()) {
                    while (reader.Read()) {
                        ret = true;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// True when at least one row changed. An Id with no row gives false.
        /// </summary>
        public bool UpdateFile(long id, string description) {
            using (SQLiteCommand cmd = _conn.CreateCommand()) {
                cmd.CommandText = "UPDATE tblFiles SET Description=@Description WHERE Id=@Id";
                SQLiteParameter parfID = new SQLiteParameter("@Id", id);
                SQLiteParameter parDesc = new SQLiteParameter("@Description", description);
                cmd.Parameters.Add(parfID);
                cmd.Parameters.Add(parDesc);
                return cmd.ExecuteNonQuery() > 0;
            }
        }
    }
}
