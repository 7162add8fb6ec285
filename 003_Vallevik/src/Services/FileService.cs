using Vallevik.Model;
using Vallevik.Model.Api_Entites;

namespace Vallevik.Services
{
    public class FileService
    {
        /// <summary>
        /// The upload token and the download domain of the cloud storage.
        /// </summary>
        public static ApiResponse<QiniuInfo> GetQiniuInfo(BasicParam basicParam)
        {
            return HttpService.GetResponse<QiniuInfo>("/api/services/app/file/GetQiniuInfo", null, basicParam);
        }

        /// <summary>
        /// Links an uploaded cloud key to a new photo record; the result is its id.
        /// </summary>
        public static ApiResponse<long> CreatePhoto(CreatePhoto photo, BasicParam basicParam)
        {
            return HttpService.GetResponse<long>("/api/services/app/file/CreatePhoto", photo, basicParam);
        }

        /// <summary>
        /// The folder of files an order message carries, to download under the order file root.
        /// </summary>
        public static ApiResponse<OrderFileContainerDto> GetFilePackage(string orderGuid, string messageGuid, BasicParam basicParam)
        {
            return HttpService.GetResponse<OrderFileContainerDto>("/api/services/app/file/GetFilePackage", new { OrderGuid = orderGuid, MessageGuid = messageGuid }, basicParam);
        }

        /// <summary>
        /// Attaches the uploaded folder to its order message once every file is up.
        /// </summary>
        public static ApiResponse UploadComplete(UploadCompleteInput input, BasicParam basicParam)
        {
            return HttpService.GetResponse("/api/services/app/file/UploadComplete", input, basicParam);
        }
    }
}
