using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DalviVio.Presentation;

namespace DalviVio.Core
{
    public class HTTPServer
    {
        #region Properties
        //Listens on all interfaces for incoming connections
        private TcpListener listener;
        public bool ServerRunning { get; set; }
        private Thread TcpServerThread;
        private Thread TcpHandleClientThread;
        private Encoding enc = Encoding.UTF8;
        private IApplicationController _appController;
        private MSFSPadController _controller;
        #endregion
        #region Constructor
        public HTTPServer(IApplicationController appController)
        {
            _appController = appController;
            _controller = new MSFSPadController(_appController);
        }
        #endregion
        /// <summary>
        /// Method that starts listening on passed port.
        /// </summary>
        /// <param name="port"></param>
        public void Start(int port)
        {
            //Start listening on port
            if (listener == null)
                listener = new TcpListener(IPAddress.Any, port);

            // Set before the thread starts, so that its loop finds it set.
            ServerRunning = true;
            TcpServerThread = new Thread(Listen);
            TcpServerThread.Start();
        }
        /// <summary>
        /// Method stopping the server
        /// </summary>
        public void Stop()
        {
            ServerRunning = false;
            listener?.Stop();
            // The listen thread lets go of its listener before a new Start makes another.
            TcpServerThread?.Join();
        }
        /// <summary>
        /// Main loop of listening thread
        /// </summary>
        private void Listen()
        {
            try
            {
                listener.Start();

                //Loop while the server is running
                while (ServerRunning)
                {
                    try
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        TcpHandleClientThread = new Thread(HandleIncomingConnections);
                        TcpHandleClientThread.Start(client);
                        
                    }
                    catch
                    {
                        //Do nothing
                    }
                }
                if (listener != null)
                {
                    listener.Stop();
                    listener = null;
                }

            }
            catch(SocketException ex)
            {
                ServerRunning = false;
                _appController.ChangeServerStatus(false);
                if(ex.ErrorCode == (int)SocketError.AddressAlreadyInUse)
                {
                    _appController.PortInUse();
                }
            }
        }
        /// <summary>
        /// Method that reads the data off the incoming stream.
        /// </summary>
        /// <param name="c"></param>
        private void HandleIncomingConnections(object c)
        {
            try
            {
                while (ServerRunning)
                {
                    String request = null;
                    byte[] response = null;

                    TcpClient client = (TcpClient)c;
                    //Get the incoming data
                    NetworkStream stream = client.GetStream();
                    request = BufferToString(stream);

                    HTTPRequest httpRequest = new HTTPRequest(request);

                    if(httpRequest.Headers.ContainsKey("Expect") && httpRequest.Headers["Expect"] == "100-continue")
                    {
                        response = enc.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                        stream.Write(response, 0, response.Length);

                        request = BufferToString(stream);

                        httpRequest.Body = request;
                    }

                    //Write the http response back then close connection.
                    response = _controller.GetResponse(httpRequest);
                    stream.Write(response, 0, response.Length);

                    stream.Close();
                    client.Dispose();
                    client.Close();
                }
            }
            catch (Exception)
            {
                ((TcpClient)c).Close();
            }
        }
        /// <summary>
        /// Read bytes off of stream and return string.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private String BufferToString(NetworkStream stream)
        {
            //Create a MemoryStream so it will continue to read until the end of all the incoming data.
            MemoryStream ms = new MemoryStream();
            Byte[] bytes = new Byte[256];

            //Loop that will keep reading until all incoming data gets stored to MemoryStream
            do
            {
                int readBytes = stream.Read(bytes, 0, bytes.Length);
                if(readBytes == 0)
                {
                    return null;
                }
                ms.Write(bytes, 0, readBytes);
            }
            while (stream.DataAvailable);

            return enc.GetString(ms.ToArray());
        }
    }
}
