// Stand-in for Best HTTP's HTTPResponse (see HTTPManager.cs).
using System.Text;

namespace BestHTTP
{
    public class HTTPResponse
    {
        public int StatusCode { get; private set; }

        /// <summary>
        /// The status text, e.g. "Not Found".
        /// </summary>
        public string Message { get; private set; }

        public byte[] Data { get; private set; }

        /// <summary>
        /// 2xx, or 304 (not modified).
        /// </summary>
        public bool IsSuccess
        {
            get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; }
        }

        /// <summary>
        /// The body read as UTF-8.
        /// </summary>
        public string DataAsText
        {
            get { return Data != null ? Encoding.UTF8.GetString(Data) : null; }
        }

        internal HTTPResponse(int statusCode, string message, byte[] data)
        {
            StatusCode = statusCode;
            Message = message;
            Data = data;
        }
    }
}
