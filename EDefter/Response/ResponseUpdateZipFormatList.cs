/*
 * Response for updating zip formats; adds no members to the base.
 */
using RalraTec.BaseEntities;

namespace EDefter.Response
{
    public class ResponseUpdateZipFormatList : ResponseBase
    {

    }
}
