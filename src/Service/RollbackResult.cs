/*
 * Carries Rollback's outcome, which is false when the product or action is not found.
 */
using System.Runtime.Serialization;

namespace AldeRo.Service
{
    [DataContract]
    public class RollbackResult
    {
        [DataMember]
        public bool Status { get; set; }
    }
}
