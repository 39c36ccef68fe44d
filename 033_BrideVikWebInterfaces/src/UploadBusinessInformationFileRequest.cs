/*
 * Request data with admin credentials, a file type, and the file contents in a FileDataBase64
 * string.
 */
namespace BrideVik.Web.Interfaces
{
    public class UploadBusinessInformationFileRequest
    {
        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public BusinessInformationFileType FileType { get; set; }

        public string FileDataBase64 { get; set; }
    }
}
