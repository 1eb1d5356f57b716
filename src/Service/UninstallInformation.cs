/*
 * Names the product whose installed entry Uninstall removes.
 */
using System;
using System.Runtime.Serialization;

namespace AldeRo.Service
{
    [DataContract]
    public class UninstallInformation
    {
        [DataMember]
        public Guid ProductId { get; set; }
    }
}
