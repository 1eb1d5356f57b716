/*
 * Carries Uninstall's outcome, copied from the Update call it makes.
 */
using System.Runtime.Serialization;

namespace AldeRo.Service
{
    [DataContract]
    public class UninstallResult
    {
        [DataMember]
        public bool Status { get; set; }
    }
}
