// Stand-in for Dropbox.Api.HttpException: an error reply, with its status code and address.
using System;

namespace Dropbox.Api
{
    public class HttpException : Exception
    {
        public HttpException(int statusCode, string message = null, Uri uri = null)
            : base(message)
        {
            StatusCode = statusCode;
            RequestUri = uri;
        }

        public int StatusCode { get; }

        public Uri RequestUri { get; }
    }
}
