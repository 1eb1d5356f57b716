/*
 * Names the installed product and the action in its history that Rollback undoes, together with
 * all later actions.
 */
using System;
using System.Runtime.Serialization;

namespace AldeRo.Service
{
    [DataContract]
    public class RollbackInformation
    {
        [DataMember]
        public Guid ProductId { get; set; }

        [DataMember]
        public Guid ActionId { get; set; }
    }
}
