/*
 * Pairs a request naming a schema file and an XML file with a response. The response reports
 * validity, an exception message and error descriptions, and its list starts empty.
 */
using System.Collections.Generic;

namespace EDefter.Request
{
    public class RequestValidateXmlWithSch
    {
        public string SchFilePath { get; set; }
        public string XmlFilePath { get; set; }
        public string XmlFileName { get; set; }
    }

    public class ResponseValidateXmlWithSch
    {
        public bool IsValid { get; set; }
        public string ExceptionMessage { get; set; }
        public List<string> ErrorDescriptionList { get; set; } = new List<string>();
    }
}
