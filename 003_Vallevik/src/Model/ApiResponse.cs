namespace Vallevik.Model
{
    /// <summary>
    /// What every backend call sends besides its body: the signed-in user's token.
    /// </summary>
    public class BasicParam
    {
        /// <summary>
        /// "Bearer xxx" once signed in; empty before.
        /// </summary>
        public string UserToken { get; set; }
    }

    public class ErrorInfo
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }
    }

    /// <summary>
    /// The backend's answer envelope: {success, result, error{message}, unAuthorizedRequest}.
    /// </summary>
    public class ApiResponse
    {
        public bool Success { get; set; }
        public ErrorInfo Error { get; set; }
        public bool UnAuthorizedRequest { get; set; }
    }

    public class ApiResponse<T> : ApiResponse
    {
        public T Result { get; set; }
    }

    public class BoolApiResponse : ApiResponse<bool>
    {
    }

    public class IntApiResponse : ApiResponse<int?>
    {
    }

    public class StringApiResponse : ApiResponse<string>
    {
    }
}
