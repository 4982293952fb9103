/*
 * Extends the base response with nullable start and end dates of an interval.
 */
using System;
using RalraTec.BaseEntities;

namespace EDefter.Response
{
    public class ResponseGetEdefterIntervalDate : ResponseBase
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
