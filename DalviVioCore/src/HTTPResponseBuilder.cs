using System.Text;

namespace DalviVio.Core
{
    /// <summary>
    /// Builds the whole HTTP/1.1 response written back to the pad's socket.
    /// </summary>
    public class HTTPResponseBuilder
    {
        public byte[] ResponseBody { get; set; } = new byte[0];
        public string ContentType { get; set; } = "text/html; charset=UTF-8";

        public byte[] BuildResponse()
        {
            return build("200 OK", ContentType, ResponseBody ?? new byte[0]);
        }

        public byte[] Build404Response()
        {
            return build("404 Not Found", "text/plain; charset=UTF-8", Encoding.UTF8.GetBytes("404 Not Found"));
        }

        /// <summary>
        /// The pad runs in a browser or in the simulator's panel, served from another origin, so
        /// every answer allows any origin; the connection is closed after each answer.
        /// </summary>
        private static byte[] build(string status, string contentType, byte[] body)
        {
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\n" +
                "Content-Type: " + contentType + "\r\n" +
                "Content-Length: " + body.Length + "\r\n" +
                "Access-Control-Allow-Origin: *\r\n" +
                "Cache-Control: no-cache\r\n" +
                "Connection: close\r\n\r\n");
            byte[] response = new byte[head.Length + body.Length];
            head.CopyTo(response, 0);
            body.CopyTo(response, head.Length);
            return response;
        }
    }
}
