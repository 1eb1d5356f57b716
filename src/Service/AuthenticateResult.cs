/*
 * Returns whether Authenticate matched, with the derived key on success and null otherwise.
 */
using System.Runtime.Serialization;

namespace AldeRo.Service
{
    [DataContract]
    public class AuthenticateResult
    {
        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public bool Status { get; set; }
    }
}
