/*
 * Requests one page, sized by PageSize and PageIndex, for a MAC address. The last request date is
 * optional and IsAllowed defaults to true.
 */
using System;

namespace EDefter.Request
{
    public class RequestGetEdefterList 
    {
        public string MacAddress { get; set; }
        public DateTime? LastEdefterRequestDate { get; set; }
        public int PageSize { get; set; }
        public int PageIndex { get; set; }
        public bool IsAllowed { get; set; } = true;
    }
}
