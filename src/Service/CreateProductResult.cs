/*
 * Carries CreateProduct's outcome, which is true whenever the call returns.
 */
using System.Runtime.Serialization;

namespace AldeRo.Service
{
    [DataContract]
    public class CreateProductResult
    {
        [DataMember]
        public bool Status { get; set; }
    }
}
