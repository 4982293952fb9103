/*
 * Extends the base response with a flag saying whether the path is valid.
 */
using RalraTec.BaseEntities;

namespace EDefter.Response
{
    public class ResponseCheckIfPathIsValid : ResponseBase
    {
        public bool IsPathValid { get; set; }
    }
}
