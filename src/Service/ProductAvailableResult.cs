/*
 * Pairs the catalogue list with the installed list, whose entries AvailableProducts fills with the
 * catalogue's versions.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using AldeRo.Model;

namespace AldeRo.Service
{
    [DataContract]
    public class ProductAvailableResult
    {
        [DataMember]
        public List<Product> Available { get; set; }

        [DataMember]
        public List<Product> Installed { get; set; }
    }
}
