/*
 * Request data with admin credentials and the BusinessInformationFileType of the file to download.
 */
namespace BrideVik.Web.Interfaces
{
    public class DownloadBusinessInformationFileRequest
    {
        public string AdminUserName { get; set; }

        public string Password { get; set; }

        public BusinessInformationFileType FileType { get; set; }
    }
}
