/*
 * Carries Update's outcome, which is false only when the product is not in the catalogue.
 */
using System.Runtime.Serialization;

namespace AldeRo.Service
{
    [DataContract]
    public class UpdateResult
    {
        [DataMember]
        public bool Status { get; set; }
    }
}
