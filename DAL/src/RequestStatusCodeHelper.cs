/*
 * Maps HTTP status codes onto RequestStatusCode for callers that decide whether to retry.
 */
using System.Net;

namespace DAL
{
    public static class RequestStatusCodeHelper
    {
        public static RequestStatusCode GetStatusFromHttp(this HttpStatusCode httpStatus)
        {
            switch (httpStatus)
            {
                case HttpStatusCode.OK:
                    return RequestStatusCode.OK;
                case HttpStatusCode.NotFound:
                    return RequestStatusCode.NotFound;
                // Server errors and timeouts (500, 408, 504) count as transient and map to
                // NeedRetry.
                case HttpStatusCode.InternalServerError:
                case HttpStatusCode.RequestTimeout:
                case HttpStatusCode.GatewayTimeout:
                    return RequestStatusCode.NeedRetry;
                // Any other code, including other success codes such as 201, becomes Error.
                default:
                    return RequestStatusCode.Error;
            }
        }
    }
}
