/*
 * Wraps a LibGit2Sharp repository kept in the single workspace folder named by
 * git:LocalRepository, together with credentials for its remote and a commit signature. The
 * constructor makes sure the workspace is a clone of the requested URL and reclones it when it is
 * not, so every instance repoints that one folder at one product's repository. FetchVersion brings
 * a branch down from origin and checks it out over the working copy, while CreateBranch publishes
 * a new branch. Dispose must be called to release the repository.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LibGit2Sharp;
using LibGit2Sharp.Handlers;

namespace AldeRo.Logic
{
    public class GitManager : IDisposable
    {
        /// <summary>
        /// Opened once in the constructor and released in Dispose.
        /// </summary>
        private readonly Repository _repository;
        /// <summary>
        /// Supplied to every fetch, pull, clone and push through a CredentialsProvider callback
        /// that ignores its arguments.
        /// </summary>
        private readonly UsernamePasswordCredentials _credentials;
        /// <summary>
        /// Its timestamp is fixed when the manager is built and reused for both pulls.
        /// </summary>
        private readonly Signature _signature;
        
        /// <summary>
        /// Reads credentials and signature from the settings. GetRepository runs last because its
        /// clone path reads _credentials.
        /// </summary>
        public GitManager(string repositoryUrl)
        {
            _credentials = new UsernamePasswordCredentials
            {
                Username = GitSettingsManager.Settings["git:Username"],
                Password = GitSettingsManager.Settings["git:Password"]
            };
            _signature = new Signature(GitSettingsManager.Settings["git:SignatureName"],
                GitSettingsManager.Settings["git:SignatureEmail"], DateTimeOffset.UtcNow);

            _repository = GetRepository(repositoryUrl);
        }

        /// <summary>
        /// Same as the other constructor but uses the caller's credentials; the signature still
        /// comes from the settings.
        /// </summary>
        public GitManager(string repositoryUrl, string username, string password)
        {
            _credentials = new UsernamePasswordCredentials
            {
                Username = username,
                Password = password
            };
            _signature = new Signature(GitSettingsManager.Settings["git:SignatureName"],
                GitSettingsManager.Settings["git:SignatureEmail"], DateTimeOffset.UtcNow);

            _repository = GetRepository(repositoryUrl);
        }

        #region branch handling

        /// <summary>
        /// Fetches every remote, then returns without changes if origin has no branch of that name.
        /// Otherwise it creates a local branch at the remote tip if there is none and makes it
        /// track origin. It then pulls, force-checks out the branch, pulls again and deletes
        /// untracked files, so local edits in the workspace do not survive.
        /// </summary>
        public void FetchVersion(string branchName)
        {
            //poll from origin
            var fetchOptions = new FetchOptions { CredentialsProvider = (url, name, types) => _credentials };
            foreach (var remote in _repository.Network.Remotes)
            {
                // Each remote is fetched with its own configured refspecs.
                Commands.Fetch(_repository, remote.Name, remote.FetchRefSpecs.Select(spec => spec.Specification), fetchOptions, null);
            }
            // Looked up after the fetch, so a branch created on the server since the last run is
            // found.
            var remoteBranch = _repository.Branches[$"origin/{branchName}"];

            //if branch does not exists remotely
            if (remoteBranch == null) return;

            //if there is no local branch, create it
            var localBranch = _repository.Branches[branchName] ??
                              _repository.CreateBranch(branchName, remoteBranch.Tip);

            //track origin branch
            _repository.Branches.Update(localBranch,
                brnch => brnch.TrackedBranch = remoteBranch.CanonicalName);

            // Setting Theirs on both options means a conflicting file takes the incoming content
            // instead of stopping the merge.
            var mergeOptions = new MergeOptions { MergeFileFavor = MergeFileFavor.Theirs, FileConflictStrategy = CheckoutFileConflictStrategy.Theirs };
            var pullOptions = new PullOptions { FetchOptions = fetchOptions, MergeOptions = mergeOptions };

            // This first pull merges into whichever branch is checked out at this moment, before
            // the checkout below switches to branchName.
            Commands.Pull(_repository, _signature, pullOptions);

            //switch branch foreach git command
            var branch = _repository.Branches[branchName];
            // Force discards local changes that would otherwise block the switch.
            Commands.Checkout(_repository, branch, new CheckoutOptions
            {
                CheckoutModifiers = CheckoutModifiers.Force
            });

            //pull double time to fix refs
            Commands.Pull(_repository, _signature, pullOptions);

            //clear untracked files from the working directory
            _repository.RemoveUntrackedFiles();
        }

        /// <summary>
        /// Removes any local branch with this name and creates a new one at the workspace's current
        /// HEAD. It points the branch at master's remote, with an upstream of its own canonical
        /// name, and pushes it. Any exception from the removal is only written to debug output, and
        /// creation goes ahead.
        /// </summary>
        public void CreateBranch(string branchName)
        {
            try
            {
                _repository.Branches.Remove(_repository.Branches[branchName]);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
            }

            var branch = _repository.CreateBranch(branchName);

            //track against master branch
            _repository.Branches.Update(branch,
                b => b.Remote = _repository.Branches["master"].RemoteName,
                b => b.UpstreamBranch = branch.CanonicalName);

            // The push relies on the Remote and UpstreamBranch values set just above.
            var pushOptions = new PushOptions { CredentialsProvider = (url, name, types) => _credentials };
            _repository.Network.Push(branch, pushOptions);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Opens the workspace when it is a repository whose origin URL exactly equals
        /// repositoryUrl. A missing origin or a different URL is raised as
        /// RepositoryNotFoundException, so it takes the same path as a missing repository. That
        /// path deletes the workspace folder, ignoring any failure, clones the URL into it with the
        /// stored credentials and opens the fresh clone.
        /// </summary>
        private Repository GetRepository(string repositoryUrl)
        {
            var workspace = GitSettingsManager.Settings["git:LocalRepository"];
            Repository repository;
            try
            {
                repository = new Repository(workspace);

                //the workspace holds another product's repository
                if (repository.Network.Remotes["origin"]?.Url != repositoryUrl)
                {
                    repository.Dispose();
                    throw new RepositoryNotFoundException($"{workspace} is not a clone of {repositoryUrl}");
                }
            }
            catch (RepositoryNotFoundException)
            {
                //clear out directory
                try
                {
                    Directory.Delete(workspace, true);
                }
                catch (Exception)
                {
                    // ignored
                }
                var cloneOptions = new CloneOptions { FetchOptions = { CredentialsProvider = (url, name, types) => _credentials } };
                Repository.Clone(repositoryUrl, workspace, cloneOptions);
                repository = new Repository(workspace);
            }

            return repository;
        }

        #endregion

        #region unmanaged resource disposing

        public void Dispose()
        {
            _repository.Dispose();
        }
        #endregion
    }
}
