/*
 * Builds a throwaway copy of the service's web root from the repository's src folder and rewrites
 * its Web.config so the service's local repository is the fixture's Workspace. It also seeds a
 * bare git remote with a master commit "v0" and makes a second bare copy of it. It then starts
 * run.sh on a port picked by the OS and polls Ping until the host answers. Call sends requests to
 * that host, and Commit pushes index.html content through the Seed clone to a branch of Remote.
 * Dispose stops the host and deletes the whole temporary folder, and the constructor calls it
 * itself if startup fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;

namespace AldeRo.Tests
{
    /// <summary>
    /// Hosts a copy of the web root with run.sh on a free loopback port; its working copy
    /// and two bare git remotes lie in a temporary folder.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// A GUID per instance keeps runs apart, and every other path lies under Root, so one rm in
        /// Dispose removes it all.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "aldero-tests-" + Guid.NewGuid().ToString("N"));
        public string Remote => Path.Combine(Root, "remote");
        public string OtherRemote => Path.Combine(Root, "other");
        public string Workspace => Path.Combine(Root, "workspace");
        /// <summary>
        /// A non-bare clone of Remote, used only by Commit to write and push commits.
        /// </summary>
        private string Seed => Path.Combine(Root, "seed");
        private readonly Process _host;
        private readonly int _port;

        public ServiceFixture()
        {
            var repository = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries to the folder holding run.sh; at the filesystem root
            // GetParent returns null, so a missing run.sh ends in an exception.
            while (!File.Exists(Path.Combine(repository, "run.sh")))
                repository = Directory.GetParent(repository).FullName;
            var src = Path.Combine(repository, "src");
            var web = Path.Combine(Root, "web");

            // Both data files start as empty JSON arrays.
            Directory.CreateDirectory(Path.Combine(web, "Data"));
            File.WriteAllText(Path.Combine(web, "Data", "model.json"), "[]");
            File.WriteAllText(Path.Combine(web, "Data", "localModel.json"), "[]");
            File.Copy(Path.Combine(src, "AldeRoService.svc"), Path.Combine(web, "AldeRoService.svc"));
            Run("cp", $"-r {src}/bin {web}/bin");
            var config = XDocument.Load(Path.Combine(src, "Web.config"));
            // Single throws unless exactly one add element has this key.
            config.Descendants("add").Single(add => (string)add.Attribute("key") == "git:LocalRepository")
                .SetAttributeValue("value", Workspace);
            config.Save(Path.Combine(web, "Web.config"));

            // With master as the initial branch, the Seed clone already sits on master, so
            // Commit("master", …) needs no checkout.
            Run("git", $"init -q --bare --initial-branch=master {Remote}");
            Run("git", $"clone -q {Remote} {Seed}");
            Commit("master", "v0");
            // Cloned after v0, so OtherRemote shares master's history but gets branches of its
            // own.
            Run("git", $"clone -q --bare {Remote} {OtherRemote}");

            // Port 0 lets the OS choose a free port, and the listener is stopped so run.sh can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _host = Process.Start(new ProcessStartInfo("bash", $"{repository}/run.sh {web} {_port}") { UseShellExecute = false });
            for (var tries = 0; ; tries++)
            {
                // A WebException means the host is not listening yet: retry every 500 ms, up to
                // 240 times (about two minutes), while the host lives. Any other failure disposes
                // and rethrows, because nothing else can dispose an object whose constructor
                // threw.
                try
                {
                    Call("Ping");
                    return;
                }
                catch (WebException) when (tries < 240 && !_host.HasExited)
                {
                    Thread.Sleep(500);
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }
        }

        /// <summary>A GET without a body, else a POST of the JSON body; the answer's XML.</summary>
        public XDocument Call(string operation, string json = null)
        {
            using (var client = new WebClient())
            {
                var url = $"http://127.0.0.1:{_port}/AldeRoService.svc/{operation}";
                // A null body selects GET; any other body, even an empty one, is POSTed as JSON.
                // Either answer must parse as XML.
                if (json == null) return XDocument.Parse(client.DownloadString(url));
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return XDocument.Parse(client.UploadString(url, json));
            }
        }

        /// <summary>Commits index.html holding the content to the remote's branch, which must be there unless it is master.</summary>
        public void Commit(string branch, string content)
        {
            // Any branch other than master is fetched and reset onto the remote's tip with -B,
            // which fails if Remote lacks it.
            if (branch != "master")
            {
                Run("git", "fetch -q", Seed);
                Run("git", $"checkout -q -B {branch} origin/{branch}", Seed);
            }
            File.WriteAllText(Path.Combine(Seed, "index.html"), content);
            Run("git", "add index.html", Seed);
            // The identity is passed per command so no global git config is needed; content
            // doubles as the commit message.
            Run("git", $"-c user.name=test -c user.email=test@localhost commit -q -m {content}", Seed);
            Run("git", $"push -q origin HEAD:{branch}", Seed);
        }

        private static void Run(string file, string arguments, string directory = null)
        {
            // An empty WorkingDirectory runs the command in the current directory.
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, WorkingDirectory = directory ?? "" }))
            {
                process.WaitForExit();
                // A non-zero exit throws, so a failed git, cp, kill or rm aborts the caller.
                if (process.ExitCode != 0) throw new Exception($"{file} {arguments}: exit {process.ExitCode}");
            }
        }

        public void Dispose()
        {
            // run.sh stops mono and nginx on SIGTERM
            Run("kill", _host.Id.ToString());
            // The files are removed only after the host has exited.
            _host.WaitForExit();
            Run("rm", $"-rf {Root}");
        }
    }
}
