/*
 * Describes an invalid file by name, step id and step description, together with a user name and
 * password.
 */
namespace EDefter.Request
{
    public class RequestSendInvalidFile
    {

        public string FileName { get; set; }
        public int  FileStepId { get; set; }
        public string FileStepDescription { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }


    }
}
