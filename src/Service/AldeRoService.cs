/*
 * Implements the web service on top of the two JSON product lists and the git workspace. Each
 * operation reads one or both lists, changes the matching product in memory and writes the whole
 * list back. Installs and rollbacks also rewrite the workspace, through GitManager and the backup
 * copies. Products, versions and actions are matched by Id. A product or action that is not found
 * is reported as Status false, while other failures surface as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AldeRo.Logic;
using AldeRo.Model;

namespace AldeRo.Service
{
    public class AldeRoService : IService
    {
        public bool Ping()
        {
            return true;
        }

        /// <summary>
        /// Copies each catalogue product's AvailableVersions onto the installed entry with the same
        /// Id, so the installed list shows the versions it could move to. Installed products that
        /// are absent from the catalogue keep a null list.
        /// </summary>
        public ProductAvailableResult AvailableProducts()
        {
            var available = GitFileSystemManager.Read(GitFileSystemManager.ModelSide.Mimelor);
            var installedProducts = GitFileSystemManager.Read(GitFileSystemManager.ModelSide.Local);

            //sync with installed values
            foreach (var product in available)
                foreach (var installed in from localProduct in installedProducts where localProduct.Id.CompareTo(product.Id) == 0 select localProduct)
                    installed.AvailableVersions = product.AvailableVersions;

            var result = new ProductAvailableResult
            {
                Available = available,
                Installed = installedProducts
            };

            return result;
        }

        /// <summary>
        /// Building and disposing a GitManager first clones the repository into the workspace, so a
        /// URL that cannot be cloned throws before anything is saved. The new product gets a fresh
        /// Id and empty lists, and no check is made for a repeated name or URL.
        /// </summary>
        public CreateProductResult CreateProduct(CreateProductInformation createProductInformation)
        {
            new GitManager(createProductInformation.RepositoryUrl).Dispose();
            var productsInMimelor = GitFileSystemManager.Read(GitFileSystemManager.ModelSide.Mimelor);
            productsInMimelor.Add(new Product { Name = createProductInformation.Name, RepositoryUrl = createProductInformation.RepositoryUrl });
            GitFileSystemManager.Persist(productsInMimelor, GitFileSystemManager.ModelSide.Mimelor);

            var result = new CreateProductResult
            {Status = true };
            return result;
        }

        /// <summary>
        /// Restores the chosen action's workspace copy and sets the installed version back to that
        /// action's FromVersion. It then drops that action and every later one, together with their
        /// backups. Example: with history A, B, C and ActionId B, the workspace receives B's
        /// backup, B and C are removed, and only A remains. The restore has to come first, because
        /// the pruning loop deletes that same backup.
        /// </summary>
        public RollbackResult Rollback(RollbackInformation rollbackInformation)
        {
            var installedProducts = GitFileSystemManager.Read(GitFileSystemManager.ModelSide.Local);
            var product = installedProducts.FirstOrDefault(prod => prod.Id == rollbackInformation.ProductId);

            if (product == null)
                return new RollbackResult { Status = false };

            var action = product.ActionHistory.FirstOrDefault(act => act.Id == rollbackInformation.ActionId);
            if (action == null)
                return new RollbackResult { Status = false };

            //rollback the backup
            GitFileSystemManager.Rollback(action);

            //revert version
            product.InstalledVersion = action.FromVersion;

            //prune actions
            var indexOfAction = product.ActionHistory.IndexOf(action);
            var actionCount = product.ActionHistory.Count;
            // Taking the range from the action's index to the end relies on history being in
            // append order, which holds because Update adds each new action last.
            var actionsToUndo = product.ActionHistory.GetRange(indexOfAction, actionCount - indexOfAction);
            foreach (var act in actionsToUndo)
            {
                product.ActionHistory.Remove(act);
                GitFileSystemManager.RemoveBackup(act);
            }

            //sync with installed values
            installedProducts
                .Remove(installedProducts.FirstOrDefault(prod => prod.Id == product.Id));
            // product is the object that was just removed, so this pair only moves it to the end
            // of the list before saving.
            installedProducts.Add(product);
            GitFileSystemManager.Persist(installedProducts, GitFileSystemManager.ModelSide.Local);

            return new RollbackResult
            {Status = true };
        }

        /// <summary>
        /// Calls Update with only ProductId set and relies on Update's branch for a version that is
        /// not found. That branch removes the installed entry without touching the workspace.
        /// </summary>
        public UninstallResult Uninstall(UninstallInformation uninstallInformation)
        {
            var status = Update(new UpdateInformation
            {
                ProductId = uninstallInformation.ProductId
            }).Status;

            return new UninstallResult
            {
                Status = status
            };
        }

        /// <summary>
        /// Installs a catalogue version of a product, or switches an installed product to it. It
        /// backs up the workspace when something is installed, checks out the version's branch,
        /// appends an action to the carried-over history and stores the product as installed. The
        /// object stored is the catalogue product, so Persist drops its AvailableVersions and it
        /// replaces the old installed entry.
        /// </summary>
        public UpdateResult Update(UpdateInformation updateInfo)
        {
            var productsInMimelor = GitFileSystemManager.Read(GitFileSystemManager.ModelSide.Mimelor);
            var installedProducts = GitFileSystemManager.Read(GitFileSystemManager.ModelSide.Local);

            var product = productsInMimelor.FirstOrDefault(prod => prod.Id == updateInfo.ProductId);
            if (product == null)
                return new UpdateResult
                {
                    Status = false
                };

            var existingProduct = installedProducts.FirstOrDefault(prod => prod.Id == updateInfo.ProductId);
            var version = product.AvailableVersions.FirstOrDefault(vers => vers.Id == updateInfo.VersionId);

            //when version is null remove the app, no version defined [TEMP]
            if (version == null)
            {
                // When nothing was installed, existingProduct is null and List.Remove simply
                // returns false.
                installedProducts.Remove(existingProduct);
                GitFileSystemManager.Persist(installedProducts, GitFileSystemManager.ModelSide.Local);

                return new UpdateResult
                {
                    Status = true
                };
            }


            var action = new Model.Action
            {
                DatePerformed = DateTime.Now,
                FromVersion = existingProduct?.InstalledVersion,
                ToVersion = version
            };
            // Taken before FetchVersion changes the workspace, so that Rollback can restore the
            // state from before the install.
            action.BackupDirectory = GitFileSystemManager.Backup(product, action);

            // The branch checked out is the one named after the version.
            using (var manager = new GitManager(product.RepositoryUrl))
                manager.FetchVersion(version.VersionName);

            // Carrying over the installed history keeps earlier actions, and their backups,
            // available to Rollback. On a first install, the catalogue product's own list is used.
            if (existingProduct != null) product.ActionHistory = existingProduct.ActionHistory;
            product.ActionHistory.Add(action);
            product.InstalledVersion = version;

            //sync with installed values
            installedProducts.Remove(installedProducts.FirstOrDefault(prod => prod.Id == product.Id));
            installedProducts.Add(product);
            GitFileSystemManager.Persist(installedProducts, GitFileSystemManager.ModelSide.Local);

            return new UpdateResult
            {
                Status = true
            };
        }

        /// <summary>
        /// Creates and pushes a branch named after the version in the product's repository. It then
        /// adds a new Version with a fresh Id to the catalogue and saves it. Because the branch is
        /// pushed first, a failure there leaves the catalogue unchanged.
        /// </summary>
        public SetVersionResult SetVersion(SetVersionInformation setVersionInformation)
        {
            var products = GitFileSystemManager.Read(GitFileSystemManager.ModelSide.Mimelor);
            var product = products.FirstOrDefault(prod => prod.Id == setVersionInformation.ProductId);

            if (product == null)
                return new SetVersionResult
                {
                    Status = false
                };

            //create the branch on the server
            using (var manager = new GitManager(product.RepositoryUrl))
                manager.CreateBranch(setVersionInformation.VersionName);

            product.AvailableVersions.Add(new Model.Version(setVersionInformation.VersionName, setVersionInformation.VersionDescription));

            GitFileSystemManager.Persist(products, GitFileSystemManager.ModelSide.Mimelor);

            return new SetVersionResult
            {
                Status = true
            };
        }

        /// <summary>
        /// Compares the given name and password with the configured git credentials. On a match,
        /// Key is the Base64 form of the SHA-256 hash of the username followed by the password, so
        /// the same pair always yields the same key; otherwise Key is null.
        /// </summary>
        public AuthenticateResult Authenticate(AuthenticateInformation authenticateInformation)
        {
            var settings = GitSettingsManager.Settings;
            var verified = authenticateInformation.Username == settings["git:Username"] &&
                           authenticateInformation.Password == settings["git:Password"];
            var result = new AuthenticateResult
            {
                Key = verified ? Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(authenticateInformation.Username + authenticateInformation.Password))) : null,
                Status = verified
            };

            return result;
        }
    }
}
