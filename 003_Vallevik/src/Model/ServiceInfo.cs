/*
 * Holds plain property bags with no logic: an upload token and domain for Qiniu storage, a
 * recharge bill's flow number and QR code, and the service's contact and client-download details.
 */
namespace Vallevik.Model
{
    public class QiniuInfo
    {
        public string UploadToken { get; set; }
        public string Domain { get; set; }
    }

    public class RechargeBillOutput
    {
        public string FlowNumber { get; set; }

        public string QrCode { get; set; }
    }

    public class ServiceInfo
    {
        public string Welcome { get; set; }

        public string QQ { get; set; }

        public string Phone { get; set; }

        public string Slogan { get; set; }

        public string ClientVersion { get; set; }
        public string ClientDownloadUrl { get; set; }
        public string LoginBackgroundUrl { get; set; }
    }
}
