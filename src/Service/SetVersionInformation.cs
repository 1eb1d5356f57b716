/*
 * Names the product and the new version; the version name becomes the pushed branch, and the
 * description is stored with it.
 */
using System;
using System.Runtime.Serialization;

namespace AldeRo.Service
{
    [DataContract]
    public class SetVersionInformation
    {
        [DataMember]
        public String VersionName { get; set; }

        [DataMember]
        public String VersionDescription { get; set; }

        [DataMember]
        public Guid ProductId { get; set; }
    }
}
