/*
 * Settings shared by all providers; subclasses add credentials and may override Init to fill in
 * defaults.
 */
using System;

namespace Cloud
{
    public class CloudParamBase
    {
        public String BucketName { get; set; }
        public Int32? DeleteAfterDays { get; set; }
        public Boolean IsAutoDelete { get; set; }
        public bool IsDeleteByDate { get; set; }
        public virtual void Init()
        {

        }
    }
}
