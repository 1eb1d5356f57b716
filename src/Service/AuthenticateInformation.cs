/*
 * Carries the user name and password that Authenticate compares with the configured git
 * credentials.
 */
using System.Runtime.Serialization;

namespace AldeRo.Service
{
    [DataContract]
    public class AuthenticateInformation
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }
    }
}
