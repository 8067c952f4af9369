namespace Web.ModuleContracts
{
    /// <summary>
    /// HTTP 响应编码
    /// </summary>
    public enum ResponseCode
    {
        /// <summary>
        ///     成功
        /// </summary>
        Success = 200,

        /// <summary>
        ///     参数无效
        /// </summary>
        InvalidParameter = 4001,

        /// <summary>
        ///     数据已存在
        /// </summary>
        DataAlreadyExists = 4002,


        /// <summary>
        ///     数据不存在
        /// </summary>
        DataNotFound = 4003,

        /// <summary>
        /// 未授权。或非本地请求
        /// </summary>
        Unauthorized = 401,

        /// <summary>
        /// 禁止
        /// </summary>
        Forbidden = 403,

        /// <summary>
        /// 未找到
        /// </summary>
        NotFound = 404,

        /// <summary>
        /// 不允许的方法
        /// </summary>
        MethodNotAllowed = 405,


        /// <summary>
        /// 请求超时
        /// </summary>
        RequestTimeout = 408,

        /// <summary>
        ///     服务器错误
        /// </summary>
        InternalServerError = 5000,

        /// <summary>
        /// 服务不可用
        /// </summary>
        ServiceUnavailable = 503,

        /// <summary>
        ///     操作无效
        /// </summary>
        InvalidOperation = 4004,
    }
}
