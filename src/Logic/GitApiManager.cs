/*
 * Hands out values read from the application settings as small dictionaries, plus a fixed list of
 * branch names. It also owns a WebClient that it creates with one extra header and releases in
 * Dispose. GetAuthentication and GetApps rebuild their dictionaries from
 * GitSettingsManager.Settings on every call, so a key missing from the configuration makes them
 * throw KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace AldeRo.Logic
{
    public class GitApiManager : IDisposable
    {
        private readonly WebClient _webClient;

        public GitApiManager()
        {
            _webClient = new WebClient();
            _webClient.Headers.Add("Bearer: key");
        }

        /// <summary>
        /// Reads four settings and returns them under shorter keys. Any setting that is absent
        /// throws before the dictionary is built.
        /// </summary>
        public Dictionary<string, string> GetAuthentication()
        {
            var username = GitSettingsManager.Settings["git:Username"];
            var password = GitSettingsManager.Settings["git:Password"];
            var signatureName = GitSettingsManager.Settings["git:SignatureName"];
            var signatureEmail = GitSettingsManager.Settings["git:SignatureEmail"];

            var authentication = new Dictionary<string, string>
            {
                {"username", username },
                { "password", password },
                { "signatureName", signatureName },
                { "signatureEmail", signatureEmail }
            };

            return authentication;
        }


        /// <summary>
        /// Returns a single entry, helloWorld, whose value is the git:AppUrl setting.
        /// </summary>
        public Dictionary<string, string> GetApps()
        {
            var helloWorld = GitSettingsManager.Settings["git:AppUrl"];

            var dic = new Dictionary<string, string>
            {
                {
                    "helloWorld", helloWorld
                }
            };

            return dic;
        }

        /// <summary>
        /// The list is fixed in code and does not ask any repository which branches exist.
        /// </summary>
        public List<string> GetVersions()
        {
            var versions = new List<string>
            {
                "master",
                "version-1.0.0",
                "version-1.0.1"
            };

            return versions;
        }

        public void Dispose()
        {
            _webClient.Dispose();
        }
    }
}
