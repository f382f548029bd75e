/*
 * Stores and looks up files attached to one feature, identified by a feature source name and a
 * UID, within a project. Each static method opens its own DBUploadFiles for the project name and
 * wraps one database call. An instance carries one file's record and derives its icon name, web
 * URL and disk path from ProjectName, FeatureSourceId, UID and FileName.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Configuration;

namespace CALVETIA.Core
{
    public class ZenvivelFile
    {
        /// <summary>
        /// Returns null when a file with this name already exists for the feature, or when the
        /// insert fails. ID is filled from GetLastInsertedId on the same DBUploadFiles, straight
        /// after the insert succeeds.
        /// </summary>
        public static ZenvivelFile AddFile(string projectName, string mapName, string featureSource, long uid, string fileName, string description)
        {
            DBUploadFiles upload = new DBUploadFiles(projectName);

            if (!upload.IsExists(fileName, featureSource, uid))
            {
                // UploadDate is today's date as day/month/year text, matching the format GetFiles
                // produces from the database.
                ZenvivelFile file = new ZenvivelFile()
                {
                    UID = uid,
                    Description = description,
                    FeatureSource = featureSource,
                    FeatureSourceId = (int)upload.GetFeatureSourceId(featureSource, false),
                    FileName = fileName,
                    MapName = mapName,
                    UploadDate = DateTime.Now.ToString("dd/MM/yyyy"),
                    ProjectName = projectName
                };

                if (upload.AddFile(fileName, description, mapName, featureSource, uid))
                {
                    file.ID = upload.GetLastInsertedId();
                    file.FeatureSourceId = (int)upload.GetFeatureSourceId(featureSource, false);
                    return file;
                }
            }

            return null;
        }

        public static string DeleteFile(string projectName, long id)
        {
            DBUploadFiles upload = new DBUploadFiles(projectName);
            return upload.DeleteFile(id);
        }

        public static ZenvivelFile[] GetFiles(string projectName, string featureSource, long uid)
        {
            List<ZenvivelFile> fileList = new List<ZenvivelFile>();
            DBUploadFiles db = new DBUploadFiles(projectName);
            IDataReader reader = db.GetFiles(featureSource, uid);
            // Each row becomes one file. UID and FeatureSource come from the arguments, not the
            // row, and FeatureSourceId is looked up again for every row.
            while(reader.Read())
            {
                ZenvivelFile f = new ZenvivelFile()
                {
                    UID = uid,
                    FeatureSource = featureSource,
                    FeatureSourceId = (int)db.GetFeatureSourceId(featureSource, false),
                    ID = (Int64)reader["Id"],
                    MapName = reader["MapName"].ToString(),
                    FileName = reader["FileName"].ToString(),
                    Description = reader["Description"].ToString()
                };
                // The UploadDate column must hold a DateTime, or the cast throws.
                f.UploadDate = ((DateTime)reader["UploadDate"]).ToString("dd/MM/yyyy");
                f.ProjectName = projectName;
                fileList.Add(f);
            }
            reader.Close();
            return fileList.ToArray();
        }

        public static bool UpdateFile(string projectName, long id, string description)
        {
            DBUploadFiles upload = new DBUploadFiles(projectName);
            return upload.UpdateFile(id, description);
        }

        public string Description { get; set; }

        public string FeatureSource { get; set; }

        public int FeatureSourceId { get; set; }

        public string FileIcon
        {
            get
            {
                // For "report.pdf" this gives ".pdf.png", trimmed to "pdf.png". A name with no
                // extension gives "png".
                return (Path.GetExtension(FileName) + ".png").Trim('.');
            }
        }

        public string FileName { get; set; }

        public string FileUrl
        {
            get
            {
                // The URL mirrors the folder layout of PathToFile: project, feature source id,
                // UID, then file name, under the application's Uploads folder.
                return VirtualPathUtility.ToAbsolute("~/Uploads/" + ProjectName + "/" + FeatureSourceId + "/" + UID + "/" + FileName);
            }
        }

        public long ID { get; set; }

        public string MapName { get; set; }

        /// <summary>
        /// הפן הפיזי לקובץ
        /// </summary>
        public string PathToFile
        {
            get
            {
                string baseFolder = ConfigurationManager.AppSettings["FilesRepositoryupload"];
                // The base folder is joined with no separator, so the setting must end with one.
                // With "C:\repo\", project "P", id 3 and UID 7, the folder is "C:\repo\P\3\7".
                string folder = baseFolder + ProjectName + Path.DirectorySeparatorChar + FeatureSourceId + Path.DirectorySeparatorChar + UID;
                string path = folder + Path.DirectorySeparatorChar + FileName;

                // An empty or missing setting makes the current directory the root.
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
                string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                string fullPath = Path.GetFullPath(path);
                string fullPathFolder = (Path.GetDirectoryName(fullPath) ?? string.Empty).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                // Both paths are compared after resolving "..", so the folder must lie under the
                // root. The file must sit directly in that folder, so a FileName holding a
                // subfolder or "..\" throws.
                if (!fullFolder.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(fullPathFolder, fullFolder, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("Invalid file path");
                }

                // Returns the path as built, not the resolved full path.
                return path;
            }
        }

        public string ProjectName { get; set; }

        public long UID { get; set; }

        public string UploadDate { get; set; }
    }
}
