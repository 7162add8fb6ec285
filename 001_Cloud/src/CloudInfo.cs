/*
 * Pairs a provider code with settings that providers parse as JSON from Content.ToString().
 */
using System;

namespace Cloud
{
    /// <summary>
    /// 云存储配置
    /// </summary>
    public class CloudInfo
    {
        public String CloudServiceName { get; set; }
        public Object Content { get; set; }//直接传一个CloudParamBase子类型的值
    }

}
