/*
 * Stores, removes and updates file attachments of map features. ZenvivelFile keeps each
 * attachment's record and returns its path or name, and this class writes or deletes the bytes on
 * disk. AddFile registers the record before writing, so nothing is written when registration
 * returns null. DeleteFile removes the record first, then the file, then its folder if that is
 * left empty. GetUidFromSelection reads an id field from the first feature of a MapGuide
 * selection.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web.Script.Serialization;
using OSGeo.MapGuide;
using GalveNix.Core;

namespace CALVETIA.Core {
  public static class ZenvivelFileManager {
    /// <summary>
    /// These settings are read once, when the type is initialized; if a key is missing,
    /// Path.Combine on the next line throws, and every later use of the class fails with a
    /// TypeInitializationException.
    /// </summary>
    private static readonly string SpatialDataFolder = ConfigurationManager.AppSettings["SpatialDataFolder"];
    private static readonly string FilesRepository = Path.Combine(SpatialDataFolder, ConfigurationManager.AppSettings["FilesRepository"]);
    private static readonly string FilesRepositoryupload = ConfigurationManager.AppSettings["FilesRepositoryupload"];

    public static void AddFile(Stream input, string projectName, string mapName, string featureSource, long uid, string fileName, string description) {
      // GetFileName drops any folder part, so "..\sub\a.pdf" becomes "a.pdf"; names that reduce to
      // empty, "." or ".." are rejected.
      string name = Path.GetFileName(fileName ?? string.Empty);
      if (string.IsNullOrEmpty(name) || name == "." || name == "..")
        throw new ArgumentException("Invalid file name.", "fileName");
      ZenvivelFile file = ZenvivelFile.AddFile(projectName, mapName, featureSource, uid, name, description);
      if (file != null) {
        string pathToFeatureId = Path.GetDirectoryName(file.PathToFile);
        if (!Directory.Exists(pathToFeatureId))
          Directory.CreateDirectory(pathToFeatureId);
        // FileMode.Create overwrites an attachment of the same name in that folder.
        var targetStream = new FileStream(Path.Combine(pathToFeatureId, name), FileMode.Create, FileAccess.Write);
        using (var bw = new BinaryWriter(targetStream)) {
          // Reading input.Length needs a seekable stream, and disposing the reader also closes
          // input.
          using (var br = new BinaryReader(input)) {
            // ReadBytes reads on until it has them all, where one Read may return fewer.
            var buffer = br.ReadBytes((int)input.Length);
            bw.Write(buffer);
            bw.Flush();
          }
        }
      }
    }

    public static void DeleteFile(string projectName, string featureSource, long featureId, long fileId) {
      string uploadingFilesDir = ConfigurationManager.AppSettings["FilesRepositoryupload"];
      string file = ZenvivelFile.DeleteFile(projectName, fileId);
      if (!string.IsNullOrEmpty(file)) {
        var dbFiles = new DBUploadFiles(projectName);
        // The path is built by joining strings, so the configured folder must end with a
        // separator.
        string attachmentToDelete = uploadingFilesDir + String.Format(@"{0}\{1}\{2}\{3}", projectName, dbFiles.GetFeatureSourceId(featureSource, false), featureId, file);
        string tmpPath = Path.GetDirectoryName(attachmentToDelete);

        File.Delete(attachmentToDelete);
        // The feature's folder is deleted once its last attachment is gone.
        if (Directory.GetFiles(tmpPath).Length == 0) 
          Directory.Delete(tmpPath);
      }
    }

    public static int GetUidFromSelection(ZenvivelMgHelper helper, string idField) {
      return GetUidFromSelection(helper, helper.Selection, idField);
    }

    public static int GetUidFromSelection(ZenvivelMgHelper helper, MgSelection selection, string idField) {
      // Only the first selected layer is used, and a layer that is not an MgLayer gives 0.
      MgLayer selectedLayer = selection.GetLayers()[0] as MgLayer;
      if (selectedLayer == null)
        return 0;
      MgFeatureQueryOptions selectionCountOption = new MgFeatureQueryOptions();
      selectionCountOption.SetFilter(selection.GenerateFilter(selectedLayer, selectedLayer.FeatureClassName));
      MgFeatureReader featureReader = helper.FeatureService.SelectFeatures(new MgResourceIdentifier(selectedLayer.FeatureSourceId), selectedLayer.FeatureClassName, selectionCountOption);
      // Only the first matching feature is read, and its value is returned.
      featureReader.ReadNext();
      int res = (int)helper.GetFeaturePropertyValue(featureReader, idField);

      featureReader.Close();
      featureReader.Dispose();
      return res;
    }

    public static void UpdateFile(string projectName, long id, string description) {
      ZenvivelFile.UpdateFile(projectName, id, description);
    }
  }
}
