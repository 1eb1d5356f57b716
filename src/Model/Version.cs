/*
 * Names one product version, which GitManager uses as a branch name, with a description and
 * publish and install dates. The parameterless constructor only assigns a fresh Id. The other also
 * sets VersionName and Description and stamps DatePublished with the local time.
 */
using System;
using System.Runtime.Serialization;

namespace AldeRo.Model
{
    [DataContract]
    public class Version
    {
        public Version()
        {
            Id = Guid.NewGuid();
        }

        public Version(string versionName, string description = "")
        {
            VersionName = versionName;
            Description = description;
            DatePublished = DateTime.Now;
            Id = Guid.NewGuid();
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string VersionName { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public DateTime DatePublished { get; set; }

        [DataMember]
        public DateTime DateInstalled { get; set; }

        public override string ToString()
        {
            return "version " + VersionName;
        }
    }
}
