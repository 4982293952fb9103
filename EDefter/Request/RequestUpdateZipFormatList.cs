/*
 * Carries a list of zip format updates; the list starts null until set.
 */
using EDefter.Entities;
using System.Collections.Generic;

namespace EDefter.Request
{
    public class RequestUpdateZipFormatList
    {
        public List<UpdateZipFormat> ZipFormatList { get; set; }
    }
}
