/*
 * Keeps file-system copies of the working repository folder, and reads and writes the two product
 * lists as JSON under the application's Data folder. Backup mirrors the workspace into
 * backup/<product name>/<action id> beside the workspace, Rollback mirrors that copy back, and
 * RemoveBackup deletes it. All three go through ClearAndCopy and RemoveFiles, which skip any path
 * containing the text .git, so the target's git metadata is neither deleted nor overwritten.
 * Persist and Read choose between model.json and localModel.json by ModelSide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using AldeRo.Model;
using Newtonsoft.Json;

namespace AldeRo.Logic
{
    public static class GitFileSystemManager
    {
        /// <summary>
        /// Chooses which JSON file Persist and Read use: Mimelor maps to model.json and Local to
        /// localModel.json.
        /// </summary>
        public enum ModelSide
        {
            Mimelor,
            Local
        }

        /// <summary>
        /// Returns null without copying when the action has no FromVersion, which Update produces
        /// when nothing is installed yet. Otherwise the returned path is stored on the action for
        /// later use by Rollback and RemoveBackup. Example: workspace C:\repos\work and product
        /// Shop give C:\repos\backup\Shop\&lt;action id&gt;.
        /// </summary>
        public static string Backup(Product product, Model.Action action)
        {
            if (action.FromVersion == null) return null;
            var workspace = GitSettingsManager.Settings["git:LocalRepository"];
            var backupPath = Path.Combine(Directory.GetParent(workspace).FullName, "backup", product.Name,
                action.Id.ToString());
            ClearAndCopy(workspace, backupPath);

            return backupPath;
        }

        /// <summary>
        /// When BackupDirectory is null, ClearAndCopy only empties the workspace and copies nothing
        /// back.
        /// </summary>
        public static void Rollback(Model.Action action)
        {
            var workspace = GitSettingsManager.Settings["git:LocalRepository"];
            ClearAndCopy(action.BackupDirectory, workspace);
        }

        /// <summary>
        /// Deletes the backup's contents, then the folder itself once it is empty.
        /// </summary>
        public static void RemoveBackup(Model.Action action)
        {
            if (action.BackupDirectory == null) return;
            RemoveFiles(action.BackupDirectory);
        }

        /// <summary>
        /// Empties targetFolder first, then recreates the source's directory tree and copies every
        /// file whose path lacks .git, overwriting existing files. Paths are mapped by replacing
        /// every occurrence of the sourceFolder text with targetFolder, so that text should appear
        /// in each path only as its prefix.
        /// </summary>
        private static void ClearAndCopy(string sourceFolder, string targetFolder)
        {
            RemoveFiles(targetFolder);

            // A null source leaves the target emptied; this is how a rollback without a backup
            // clears the workspace.
            if (sourceFolder == null)
                return;
            // Created up front so that top-level files can be copied even when the source has no
            // subdirectories.
            Directory.CreateDirectory(targetFolder);

            //clone directories
            foreach (var dirPath in Directory.GetDirectories(sourceFolder, "*", SearchOption.AllDirectories).Where(fl => fl != null && !fl.Contains(".git")))
                Directory.CreateDirectory(dirPath.Replace(sourceFolder, targetFolder));

            //clone files
            foreach (var newPath in Directory.GetFiles(sourceFolder, "*.*", SearchOption.AllDirectories).Where(fl => fl != null && !fl.Contains(".git")))
                File.Copy(newPath, newPath.Replace(sourceFolder, targetFolder), true);
        }

        /// <summary>
        /// Deletes the top-level files and whole subdirectories whose paths do not contain .git,
        /// then removes the directory itself only if nothing is left. A missing directory or denied
        /// access ends the method without an error, possibly after part of the content has already
        /// been deleted.
        /// </summary>
        private static void RemoveFiles(string directory)
        {
            try
            {
                // The filter tests the file's directory name, which is the same for every file at
                // this level, so if the directory's own path contains .git, no file here is
                // deleted.
                foreach (var file in new DirectoryInfo(directory).GetFiles().Where(fl => fl.DirectoryName != null && !fl.DirectoryName.Contains(".git")))
                    file.Delete();
                foreach (var subDirectory in new DirectoryInfo(directory).GetDirectories().Where(dr => dr != null && !dr.FullName.Contains(".git")))
                    subDirectory.Delete(true);
                try
                {
                    // A directory that still holds .git entries is kept, and any failure of this
                    // last delete is swallowed.
                    if (Directory.Exists(directory) && Directory.GetFileSystemEntries(directory).Length == 0)
                    {
                        Directory.Delete(directory);
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (FileNotFoundException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Before writing, sets InstalledVersion to null on every product for the Mimelor side, or
        /// AvailableVersions for the Local side, so each file holds only its half of the data. The
        /// caller's product objects are changed as well.
        /// </summary>
        public static void Persist(List<Product> products, ModelSide modelSide)
        {
            if (modelSide == ModelSide.Mimelor)
            {
                products.ForEach(prod => prod.InstalledVersion = null);
                File.WriteAllText($@"{HostingEnvironment.ApplicationPhysicalPath}\Data\model.json",
                    new JavaScriptSerializer().Serialize(products));
            }
            else
            {
                products.ForEach(prod => prod.AvailableVersions = null);
                File.WriteAllText($@"{HostingEnvironment.ApplicationPhysicalPath}\Data\localModel.json",
                    new JavaScriptSerializer().Serialize(products));
            }
        }

        /// <summary>
        /// A missing file throws. Products come back with whichever version field Persist cleared
        /// set to null.
        /// </summary>
        public static List<Product> Read(ModelSide modelSide)
        {
            var file = modelSide == ModelSide.Mimelor
                ? File.ReadAllText($@"{HostingEnvironment.ApplicationPhysicalPath}\Data\model.json")
                : File.ReadAllText($@"{HostingEnvironment.ApplicationPhysicalPath}\Data\localModel.json");

            var jsonObject = JsonConvert.DeserializeObject<List<Product>>(file);

            return jsonObject;
        }
    }
}
