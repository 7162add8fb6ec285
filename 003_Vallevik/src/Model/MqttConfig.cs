namespace Vallevik.Model
{
    /// <summary>
    /// Connection settings for the MQTT messaging service, delivered in the login response.
    /// </summary>
    public class MqttConfig
    {
        /// <summary>
        /// 服务器
        /// </summary>
        public string Server
        {
            get;
            set;
        }

        /// <summary>
        /// 端口
        /// </summary>
        public int Port
        {
            get;
            set;
        }

        /// <summary>
        /// 账户
        /// </summary>
        public string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password
        {
            get;
            set;
        }

        /// <summary>
        /// 主题
        /// </summary>
        public string Topic
        {
            get;
            set;
        }

        /// <summary>
        /// 客户端唯一ID
        /// </summary>
        public string ClinetId
        {
            get;
            set;
        }
    }
}
