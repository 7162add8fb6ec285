/*
 * Groups a Customer record, its MqttConfig connection settings and a token string into one
 * response object with no logic of its own.
 */
using Vallevik.Model.Api_Entites;

namespace Vallevik.Model
{
    public class CustomerResponse
    {
        /// <summary>
        /// 返回数据
        /// </summary>
        public Customer Customer
        {
            get;
            set;
        }

        public MqttConfig Mqtt
        {
            get;
            set;
        }

        public string Token
        {
            get;
            set;
        }
    }
}
