/*
 * Describes a parts lookup request. It holds dealership, organization and caller Guids, plus a
 * list of RequestInfo entries. Each entry names a catalog code, a FicheFinder source code, a
 * manufacturer code and a quantity, all as strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace MicroficheServerCommon
{
    public class Request
    {
        [DataMember]
        public Guid DealershipId { get; set; }

        [DataMember]
        public Guid OrganizationId { get; set; }

        [DataMember]
        public Guid UserCall { get; set; }
        [DataMember]
        public List<RequestInfo> ListSearch { get; set; }

    }

    public class RequestInfo
    {
        [DataMember]
        public string CatalogCodeValue { get; set; }

        [DataMember]
        public string FicheFinderSourceCode { get; set; }

        [DataMember]
        public string ManufacturerCode { get; set; }

        /// <summary>
        /// The quantity is kept as text, and nothing here parses it.
        /// </summary>
        [DataMember]
        public string Qty { get; set; }

    }
}
