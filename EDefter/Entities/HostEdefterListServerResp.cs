/*
 * Host reply carrying ready file entries; its public list field starts out empty rather than null.
 */
using EDefter.Model;
using RalraTec.BaseEntities;
using System.Collections.Generic;

namespace EDefter.Entities
{
    public class HostEdefterListServerResp:ResponseBase
    {
        public List<ReadyHostEdefter> HostReadyEdefterList = new List<ReadyHostEdefter>();
    }
}
