/*
 * Marks a response as successful, setting its code to 0 and both descriptions to "SUCCESS".
 */
using RalraTec.BaseEntities;

namespace RalraTec.Helper
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Leaves MessageGUID, EncryptedData and the parameter error list unchanged.
        /// </summary>
        public static void PopulateResp(this ResponseBase resp)
        {
            resp.ErrorCode = (int)PMT_RETURN_CODES.SUCCESS;
            resp.ErrorDescription = PMT_RETURN_CODES.SUCCESS.ToString();
            resp.ErrorDescriptionUI = PMT_RETURN_CODES.SUCCESS.ToString();
        }

    }
}
