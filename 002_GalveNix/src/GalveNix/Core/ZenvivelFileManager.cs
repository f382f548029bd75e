/*
 * Links uploaded and deleted files to features, keeping the files on disk in step with their
 * records. AddFile first registers the file through CALVETIA.Core.ZenvivelFile and writes bytes
 * only when a record comes back. DeleteFile removes the record first, then deletes the file that
 * record named and prunes its folder once it is empty. GetUidFromSelection reads the id field of
 * the first selected feature, giving callers a uid to pass to AddFile. Configured paths are read
 * once, into static fields, when the class is first used.
 */
using System;
using System.Configuration;
using System.IO;
using OSGeo.MapGuide;

namespace GalveNix.Core {
    public static class ZenvivelFileManager {

        /// <summary>
        /// The caller's fileName becomes the name on disk; only the folder part of file.PathToFile
        /// is used.
        /// </summary>
        public static void AddFile(Stream input, string projectName, string mapName, string featureSource, long uid, string fileName, string description) {
            CALVETIA.Core.ZenvivelFile file = CALVETIA.Core.ZenvivelFile.AddFile(projectName, mapName, featureSource, uid, fileName, description);
            if (file != null) {
                // file written on the next to the spatial storage
                string folderName = Path.GetDirectoryName(file.PathToFile);
                if (!Directory.Exists(folderName)) {
                    Directory.CreateDirectory(folderName);
                }
                // The trailing separator makes the prefix test exact. With folder C:\data\12 and
                // fileName ..\123\x.txt, the target is C:\data\123\x.txt: it starts with
                // "C:\data\12" but not with "C:\data\12\", so it is refused.
                string folderFullPath = Path.GetFullPath(folderName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string targetPath = Path.GetFullPath(Path.Combine(folderName, fileName));
                if (!targetPath.StartsWith(folderFullPath, StringComparison.OrdinalIgnoreCase)) {
                    throw new ArgumentException("Invalid file name.", "fileName");
                }
                // FileMode.Create replaces an existing file of the same name, and the BinaryWriter
                // closes fs when it is disposed.
                FileStream fs = new FileStream(targetPath,
                                                  FileMode.Create,
                                                  FileAccess.Write);
                using (BinaryWriter writer = new BinaryWriter(fs)) {
                    // Disposing the reader also closes input, so the caller cannot reuse the
                    // stream afterwards. input must report its Length, which a non-seekable stream
                    // does not.
                    using (BinaryReader reader = new BinaryReader(input)) {
                        // ReadBytes reads on until it has them all, where one Read may return fewer.
                        byte[] bytes = reader.ReadBytes((int)input.Length);
                        writer.Write(bytes);
                        writer.Flush();
                    }
                }
            }
        }

        public static void DeleteFile(string projectName, string featureSource, long featureId, long fileId) {

            string fileRepository = ConfigurationManager.AppSettings["FilesRepositoryupload"];

            // The record goes first; a null or empty result means there is no stored name, and the
            // disk is left as it is.
            string fileToDelete = CALVETIA.Core.ZenvivelFile.DeleteFile(projectName, fileId);
            if (!String.IsNullOrEmpty(fileToDelete)) {
                DBUploadFiles dbUpload = new DBUploadFiles(projectName);
                // The repository setting is joined by plain concatenation, so it has to end with a
                // separator. The rest forms project\featureSourceId\featureId\fileName, for
                // example proj\7\42\a.pdf.
                string fullPath = fileRepository + Path.Combine(projectName,
                        dbUpload.GetFeatureSourceId(featureSource, false).ToString(), featureId.ToString(),
                        fileToDelete);
                string folderPath = Path.GetDirectoryName(fullPath);
                File.Delete(fullPath);
                // Only the feature's own folder is removed when it empties; the feature-source and
                // project folders stay.
                if (Directory.GetFiles(folderPath).Length == 0) {
                    Directory.Delete(folderPath);
                }

            }



        }

        /// <summary>
        /// mgSession
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="idField"></param>
        /// <returns></returns>
        public static int GetUidFromSelection(ZenvivelMgHelper helper, string idField) {
            // Uses the selection the helper already holds.
            return GetUidFromSelection(helper, helper.Selection, idField);
        }
        /// <summary>
        /// Gets the MgSession from the selection and query the database and returns the
        /// uid of the selected item.
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="selection"></param>
        /// <param name="idField"></param>
        /// <returns></returns>
        public static int GetUidFromSelection(ZenvivelMgHelper helper, MgSelection selection, string idField) {
            // we have a selection. fetch the unit id of the selected item.        
            // select the first layer and query the feature. if this 
            MgLayer mgLayer = selection.GetLayers()[0] as MgLayer;
            // 0 is returned when the first selected layer is not an MgLayer, so callers get 0 when
            // no uid was found.
            if (mgLayer == null) {
                return 0;
            }
            MgFeatureQueryOptions queryOptions = new MgFeatureQueryOptions();
            // The filter built from the selection limits the query to the selected features of
            // this layer's class, and only the first row is read.
            queryOptions.SetFilter(selection.GenerateFilter(mgLayer, mgLayer.FeatureClassName));
            MgFeatureReader sourceFeatures = helper.FeatureService.SelectFeatures(new MgResourceIdentifier(mgLayer.FeatureSourceId), mgLayer.FeatureClassName, queryOptions);
            sourceFeatures.ReadNext();
            int uid = (int)helper.GetFeaturePropertyValue(sourceFeatures, idField);
            sourceFeatures.Close();
            sourceFeatures.Dispose();
            return uid;

        }
        #region Beware! in conjunction with register.aspx.cs

        public static void UpdateFile(string projectName, long id, string description) {
            CALVETIA.Core.ZenvivelFile.UpdateFile(projectName, id, description);
        }

        /// <summary>
        /// These are set on first use of the class. If SpatialDataFolder or FilesRepository is
        /// missing from the settings, Path.Combine throws, and every later call into the class
        /// fails with a TypeInitializationException.
        /// </summary>
        static readonly string SpatialDataFolder = ConfigurationManager.AppSettings["SpatialDataFolder"];
        static readonly string FilesRepository = Path.Combine(SpatialDataFolder,ConfigurationManager.AppSettings["FilesRepository"]);
        static readonly string FilesRepositoryupload = ConfigurationManager.AppSettings["FilesRepositoryupload"];
        #endregion
    }
}
