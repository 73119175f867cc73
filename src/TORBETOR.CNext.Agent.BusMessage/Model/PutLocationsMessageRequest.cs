/*
 * Location upload that inherits username and password from the account request. With them it
 * inherits password masking and an equality that compares only the credentials, so LastSyncDate
 * and Locations do not affect Equals.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using TORBETOR.CNext.Agent.Dto.Common;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class PutLocationsMessageRequest : AccountMessageRequest
    {
        [DataMember]
        public DateTimeOffset LastSyncDate { get; set; }
        [DataMember]
        public List<ImportLocationRequest> Locations { get; set; }
    }
}
