/*
 * Exposes the web application's appSettings as a new dictionary on every read. Each access copies
 * all keys, and indexing a missing key throws KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Configuration;

namespace AldeRo.Logic
{
    public static class GitSettingsManager
    {
        public static Dictionary<string, string> Settings
        {
            get
            {
                var settings = WebConfigurationManager.AppSettings;
                return settings.AllKeys.ToDictionary(key => key, key => settings[key]);
            }
        }
    }
}
