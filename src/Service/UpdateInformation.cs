/*
 * Names the catalogue product and the version to install; a VersionId that matches no version
 * removes the installed entry.
 */
using System;
using System.Runtime.Serialization;

namespace AldeRo.Service
{
    [DataContract]
    public class UpdateInformation
    {
        [DataMember]
        public Guid ProductId { get; set; }

        [DataMember]
        public Guid VersionId { get; set; }
    }
}
