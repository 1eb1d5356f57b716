/*
 * Drives each service operation end to end against one hosted instance shared through the class
 * fixture. Helpers build JSON bodies by string interpolation, find products by name in the
 * Available or Installed list of the "Available" answer, and read their Id, VersionName,
 * InstalledVersion and Action elements. Elements are matched by local name only, so namespaces in
 * the answer do not matter. All tests share one remote, one working copy and the service's data,
 * so each uses its own names. A file check on index.html holds only right after the test's own
 * install or rollback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace AldeRo.Tests
{
    /// <summary>
    /// One test a job, through the hosted service. The products share the remote and the working copy;
    /// each test uses its own product and version names.
    /// </summary>
    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// The same fixture instance serves every test in the class.
        /// </summary>
        private readonly ServiceFixture _service;

        public ServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>
        /// Reads the file the service checked out, since the fixture pointed the service's local
        /// repository at Workspace.
        /// </summary>
        private string Index => File.ReadAllText(Path.Combine(_service.Workspace, "index.html"));

        private static IEnumerable<XElement> Named(XContainer container, string name) =>
            container.Descendants().Where(element => element.Name.LocalName == name);

        /// <summary>
        /// Single throws if the element has no child, or more than one, of that name.
        /// </summary>
        private static string Value(XElement element, string name) =>
            element.Elements().Single(child => child.Name.LocalName == name).Value;

        /// <summary>
        /// Needs exactly one Status element in the answer; only the text "true" counts as success.
        /// </summary>
        private bool Status(string operation, string json) => Named(_service.Call(operation, json), "Status").Single().Value == "true";

        /// <summary>The product of that name in the list "Available" or "Installed", or null.</summary>
        private XElement Product(string list, string name) =>
            Named(Named(_service.Call("Available"), list).Single(), "Product").SingleOrDefault(product => Value(product, "Name") == name);

        /// <summary>
        /// Doubled braces are literal JSON braces; without a remote the product uses the fixture's
        /// Remote.
        /// </summary>
        private string CreateProduct(string name, string remote = null)
        {
            Assert.True(Status("Product", $"{{\"Name\":\"{name}\",\"RepositoryUrl\":\"{remote ?? _service.Remote}\"}}"));
            // Throws if the new product is missing from the Available list, because Product then
            // returns null.
            return Value(Product("Available", name), "Id");
        }

        /// <summary>Sets the version, then commits index.html holding the version's name to its branch on the remote.</summary>
        private string SetVersion(string productId, string productName, string versionName)
        {
            Assert.True(Status("SetVersion", $"{{\"ProductId\":\"{productId}\",\"VersionName\":\"{versionName}\",\"VersionDescription\":\"test\"}}"));
            // Must follow SetVersion, because Commit checks out origin/versionName, which only the
            // service's push creates.
            _service.Commit(versionName, versionName);
            return Value(Named(Product("Available", productName), "Version").Single(version => Value(version, "VersionName") == versionName), "Id");
        }

        private bool Install(string productId, string versionId) =>
            Status("Install", $"{{\"ProductId\":\"{productId}\",\"VersionId\":\"{versionId}\"}}");

        private bool Rollback(string productId, string actionId) =>
            Status("Rollback", $"{{\"ProductId\":\"{productId}\",\"ActionId\":\"{actionId}\"}}");

        private string InstalledVersion(string productName) =>
            Named(Named(Product("Installed", productName), "InstalledVersion").Single(), "VersionName").SingleOrDefault()?.Value;

        private List<string> Actions(string productName) =>
            Named(Product("Installed", productName), "Action").Select(action => Value(action, "Id")).ToList();

        [Fact]
        public void Ping_AnswersTrue()
        {
            Assert.Equal("true", _service.Call("Ping").Root.Value);
        }

        [Fact]
        public void CreateProduct_ClonesTheRemoteAndListsTheProduct()
        {
            CreateProduct("created");

            // The working copy's git config names the remote it was cloned from.
            Assert.Contains(_service.Remote, File.ReadAllText(Path.Combine(_service.Workspace, ".git", "config")));
            Assert.Null(Product("Installed", "created"));
        }

        [Fact]
        public void SetVersion_PushesTheBranchAndListsTheVersion()
        {
            var productId = CreateProduct("versioned");

            // Commit checks the branch out from the remote: it fails unless SetVersion pushed it
            SetVersion(productId, "versioned", "set-1.0.0");

            // Exactly one version, with this name, is listed for the product.
            Assert.Equal(new[] { "set-1.0.0" }, Named(Product("Available", "versioned"), "VersionName").Select(name => name.Value));

            // a product on another remote: the working copy is cloned from it and the branch pushed there
            var otherId = CreateProduct("other", _service.OtherRemote);
            Assert.True(Status("SetVersion", $"{{\"ProductId\":\"{otherId}\",\"VersionName\":\"other-1.0.0\",\"VersionDescription\":\"test\"}}"));
            // In a bare repository a loose branch ref is the file refs/heads/<name>, so its
            // presence shows the push reached OtherRemote rather than Remote.
            Assert.True(File.Exists(Path.Combine(_service.OtherRemote, "refs", "heads", "other-1.0.0")));
        }

        [Fact]
        public void Install_ChecksTheVersionOutAndListsItInstalledWithItsAvailableVersions()
        {
            var productId = CreateProduct("installed");
            var versionId = SetVersion(productId, "installed", "install-1.0.0");

            Assert.True(Install(productId, versionId));

            // SetVersion committed the version's name as the file's text, so the content
            // identifies the checked-out branch.
            Assert.Equal("install-1.0.0", Index);
            Assert.Equal("install-1.0.0", InstalledVersion("installed"));
            Assert.Equal(new[] { "install-1.0.0" },
                Named(Named(Product("Installed", "installed"), "AvailableVersions").Single(), "VersionName").Select(name => name.Value));
        }

        [Fact]
        public void Rollback_RestoresTheFilesAndVersionBeforeTheActionAndPrunesItAndLaterOnes()
        {
            var productId = CreateProduct("rolledBack");
            var first = SetVersion(productId, "rolledBack", "rollback-1.0.0");
            var second = SetVersion(productId, "rolledBack", "rollback-1.0.1");
            Assert.True(Install(productId, first));
            Assert.True(Install(productId, second));
            Assert.Equal("rollback-1.0.1", Index);

            // Action 1 is the second install: rolling it back restores the state it replaced
            // (version 1.0.0) and prunes it, leaving one action.
            Assert.True(Rollback(productId, Actions("rolledBack")[1]));
            Assert.Equal("rollback-1.0.0", Index);
            Assert.Equal("rollback-1.0.0", InstalledVersion("rolledBack"));
            Assert.Single(Actions("rolledBack"));

            // the first action had nothing installed before it: rolling it back leaves no files and no version
            Assert.True(Install(productId, second));
            Assert.True(Rollback(productId, Actions("rolledBack")[0]));
            // Only .git is left: the rollback removed every checked-out file.
            Assert.Equal(new[] { ".git" }, Directory.GetFileSystemEntries(_service.Workspace).Select(Path.GetFileName));
            Assert.Null(InstalledVersion("rolledBack"));
            Assert.Empty(Actions("rolledBack"));

            // An action id the product never had answers false.
            Assert.False(Rollback(productId, Guid.NewGuid().ToString()));
        }

        [Fact]
        public void Uninstall_RemovesTheProductFromTheInstalledList()
        {
            var productId = CreateProduct("uninstalled");
            Assert.True(Install(productId, SetVersion(productId, "uninstalled", "uninstall-1.0.0")));

            Assert.True(Status("Uninstall", $"{{\"ProductId\":\"{productId}\"}}"));

            Assert.Null(Product("Installed", "uninstalled"));
        }

        [Fact]
        public void Authenticate_AcceptsTheConfiguredAccountOnlyAndKeepsThePasswordOutOfTheKey()
        {
            var result = _service.Call("Authenticate", "{\"Username\":\"aldero\",\"Password\":\"aldero\"}");

            Assert.Equal("true", Named(result, "Status").Single().Value);
            // Username and password are both "aldero", so the key must contain neither in clear
            // text.
            Assert.DoesNotContain("aldero", Named(result, "Key").Single().Value);
            Assert.NotEmpty(Named(result, "Key").Single().Value);
            // The right username with a wrong password is refused.
            Assert.False(Status("Authenticate", "{\"Username\":\"aldero\",\"Password\":\"wrong\"}"));
        }

        [Fact]
        public void UnknownProduct_AnswersStatusFalse()
        {
            var unknown = Guid.NewGuid().ToString();

            Assert.False(Install(unknown, unknown));
            // An unknown product is refused for SetVersion too, even with no VersionDescription in
            // the body.
            Assert.False(Status("SetVersion", $"{{\"ProductId\":\"{unknown}\",\"VersionName\":\"unknown\"}}"));
            Assert.False(Rollback(unknown, unknown));
        }
    }
}
