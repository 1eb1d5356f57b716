/*
 * Carries SetVersion's outcome, which is false when the product is not in the catalogue.
 */
using System.Runtime.Serialization;

namespace AldeRo.Service
{
    [DataContract]
    public class SetVersionResult
    {
        [DataMember]
        public bool Status { get; set; }
    }
}
