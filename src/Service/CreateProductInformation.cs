/*
 * Carries the name and repository URL that CreateProduct clones and adds to the catalogue.
 */
using System.Runtime.Serialization;

namespace AldeRo.Service
{
    [DataContract]
    public class CreateProductInformation
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string RepositoryUrl { get; set; }
    }
}
