/*
 * Holds path entries with credentials. Each entry wraps one PathDTO, and the public list field
 * starts empty rather than null.
 */
using System.Collections.Generic;
using EDefter.Entities;

namespace EDefter.Request
{
    public class RequestUpdateEdefterPath
    {
        public List<EdefterPathList> EdefterPathList = new List<EdefterPathList>();
        public string Username { get; set; }
        public string UserPassword { get; set; }
    }

    public class EdefterPathList
    {
        public PathDTO EdefterPath { get; set; }
    }
}
