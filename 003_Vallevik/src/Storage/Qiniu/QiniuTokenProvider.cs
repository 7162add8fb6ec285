using System;
using Vallevik.Services;

namespace Vallevik.Storage.Qiniu
{
    /// <summary>
    /// Where uploaders get their upload token; the application points it at QiniuTokenCache.
    /// </summary>
    public static class QiniuTokenProvider
    {
        public static QiniuTokenAccessorHanlder TokenAccessor { get; set; }
    }

    public static class QiniuTokenCache
    {
        private static readonly object sync = new object();

        /// <summary>
        /// The signed-in user's upload token, fetched from the backend the first time it is missing.
        /// </summary>
        public static string GetUploadToken()
        {
            lock (sync)
            {
                if (string.IsNullOrEmpty(GlobalContext.Current.QiniuInfo?.UploadToken))
                {
                    var response = FileService.GetQiniuInfo(GlobalContext.Current.BasicParam);
                    if (!response.Success)
                    {
                        throw new InvalidOperationException(response.Error.Message);
                    }
                    GlobalContext.Current.QiniuInfo = response.Result;
                }
                return GlobalContext.Current.QiniuInfo.UploadToken;
            }
        }
    }
}
