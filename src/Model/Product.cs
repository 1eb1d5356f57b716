/*
 * Describes one product: its repository URL, the installed version, the versions offered for it
 * and its history of actions. Persist clears one of the two version fields, depending on which
 * file it writes. A new instance starts with empty lists and a fresh Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace AldeRo.Model
{
    [DataContract]
    public class Product
    {
        public Product()
        {
            AvailableVersions = new List<Version>();
            ActionHistory = new List<Action>();
            Id = Guid.NewGuid();
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public Version InstalledVersion { get; set; }

        [DataMember]
        public List<Action> ActionHistory { get; set; }

        [DataMember]
        public List<Version> AvailableVersions { get; set; }

        [DataMember]
        public string RepositoryUrl { get; set; }

        /// <summary>
        /// Searches AvailableVersions when that list exists and checks InstalledVersion only when
        /// the list is null. Example: a product read from localModel.json has a null
        /// AvailableVersions, so an id equal to InstalledVersion.Id returns the installed version
        /// and any other id returns null.
        /// </summary>
        public Version GetVersion(Guid id)
        {
            if (AvailableVersions == null && InstalledVersion == null)
                return null;
            if (AvailableVersions == null && InstalledVersion.Id == id)
                return InstalledVersion;
            return AvailableVersions?.FirstOrDefault(vers => vers.Id == id);
        }

        public override string ToString()
        {
            return $"Product {Name} with {InstalledVersion}, has {AvailableVersions?.Count ?? 0} other versions available.";
        }
    }
}
