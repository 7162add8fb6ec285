/*
 * Selects whether a provider sets up upload support, download support, or both.
 */
namespace Cloud
{
    public class Enums
    {
        public enum LoadEnum
        {
            LoadAll,//上传和下载配置均加载
            LoadUpConfig,//加载上传配置监听器
            LoadDwConfig//加载下载配置监听器
        }
    }
}
