/*
 * Carries the outcome of a cloud call: a three-valued status, an optional code and message, and a
 * payload of any type.
 */
using System;

namespace Cloud
{
    public class ApiResponse
    {
        public ApiResponse()
        {

        }
        public enum ExecuteStatus
        {
            Error=-1,
            Fail = 0,
            Success=1
        }
        public ExecuteStatus Status { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }

        public virtual Object Content { get; set; }
    }
}
