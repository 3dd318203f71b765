/*
 * An exception that carries a numeric status code and an arbitrary error object along with its
 * message.
 */
using System;

namespace ELVIREN.Shared.Domain.Exceptions
{
    public class ApiException : Exception
    {
        public int StatusCode { get; set; }
        public object Error { get; set; }

        /// <summary>
        /// The status code defaults to 200, so an error needs its code passed explicitly, as
        /// SqlValidations passes 400.
        /// </summary>
        public ApiException(int statusCode = 200, string message = "", object error = null) : base(message)
        {
            StatusCode = statusCode;
            Error = error;
        }
    }
}
