// Stand-in application server: speaks the .NET Message Framing protocol of an unsecured
// NetTcpBinding on a TcpListener and dispatches each message to a Session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using KNmPconuBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    /// <summary>
    /// Listens on 127.0.0.1 and keeps one Session per connection over one in-memory database.
    /// </summary>
    public class StandInServer
    {
        const string Namespace = "http://kactus";
        readonly string path;
        readonly SqliteConnection database = new SqliteConnection("Data Source=:memory:");
        readonly List<TcpClient> clients = new List<TcpClient>();
        readonly BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
        TcpListener listener;

        public StandInServer(string path)
        {
            this.path = path;
            database.Open();
            Session.Run(database, "CREATE TABLE SALIDAS (USUARIO, EMPRESA, PROGRAMA, FECHA)", new object[0], out _);
        }

        /// <summary>
        /// Starts listening on the port (0: a free one) and returns the port.
        /// </summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            TcpListener accepting = listener;
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await accepting.AcceptTcpClientAsync();
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    _ = Task.Run(() => Serve(client));
                }
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Closes the listener and every open session, as a restarted server would.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                clients.ForEach(client => client.Close());
                clients.Clear();
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                Session session = new Session(database);
                string via = "";
                int record;
                while ((record = stream.ReadByte()) != 0x0C)
                {
                    switch (record)
                    {
                        // Version, mode and known-encoding records are skipped without checking
                        // their values, and an unknown record type drops the connection without a
                        // fault. A WCF service host instead answers an unsupported version, mode
                        // or encoding with a framing fault.
                        case 0x00:
                            ReadBytes(stream, 2);
                            break;
                        case 0x01:
                        case 0x03:
                            stream.ReadByte();
                            break;
                        case 0x02:
                            via = Encoding.UTF8.GetString(ReadBytes(stream, ReadSize(stream)));
                            break;
                        default:
                            return;
                    }
                }
                if (!via.EndsWith("/" + path))
                {
                    byte[] fault = Encoding.UTF8.GetBytes("http://schemas.microsoft.com/ws/2006/05/framing/faults/EndpointNotFound");
                    WriteRecord(stream, 0x08, new ArraySegment<byte>(fault));
                    return;
                }
                stream.WriteByte(0x0B);
                while ((record = stream.ReadByte()) == 0x06)
                {
                    Message request = encoder.ReadMessage(new ArraySegment<byte>(ReadBytes(stream, ReadSize(stream))), buffers);
                    WriteRecord(stream, 0x06, encoder.WriteMessage(Dispatch(session, request), int.MaxValue, buffers));
                }
                if (record == 0x07)
                {
                    stream.WriteByte(0x07);
                }
            }
            catch (Exception)
            {
                // The connection was lost or closed by Stop; its session ends with it.
            }
            finally
            {
                client.Close();
                lock (clients)
                {
                    clients.Remove(client);
                }
            }
        }

        /// <summary>
        /// Calls the operation whose Action the request names and builds its reply, or a fault
        /// holding the message of what the operation threw.
        /// </summary>
        static Message Dispatch(Session session, Message request)
        {
            string action = request.Headers.Action;
            Message reply;
            try
            {
                MethodInfo method = typeof(IAppServerService).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == action);
                if (session.Usuario == null && method.Name != "ProgramLogin")
                {
                    throw new InvalidOperationException("La sesión no ha iniciado con ProgramLogin");
                }
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = new object[parameters.Length];
                XmlDictionaryReader reader = request.GetReaderAtBodyContents();
                reader.ReadStartElement();
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (!parameters[i].IsOut)
                    {
                        args[i] = Serializer(parameters[i].ParameterType, parameters[i].Name).ReadObject(reader);
                    }
                }
                object result = method.Invoke(session, args);
                MemoryStream body = new MemoryStream();
                using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateTextWriter(body, Encoding.UTF8, false))
                {
                    writer.WriteStartElement(method.Name + "Response", Namespace);
                    if (method.ReturnType != typeof(void))
                    {
                        Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                    }
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        if (parameters[i].ParameterType.IsByRef)
                        {
                            Serializer(parameters[i].ParameterType, parameters[i].Name).WriteObject(writer, args[i]);
                        }
                    }
                    writer.WriteEndElement();
                }
                body.Position = 0;
                reply = Message.CreateMessage(request.Version, action + "Response", XmlDictionaryReader.CreateTextReader(body, XmlDictionaryReaderQuotas.Max));
            }
            catch (Exception ex)
            {
                Exception error = ex is TargetInvocationException ? ex.InnerException : ex;
                // The fault always carries the message of what the operation threw. A WCF service
                // host by default sends only a generic fault unless exception details are switched
                // on, and the tests compare against this message.
                reply = Message.CreateMessage(request.Version, new FaultCode("Receiver"), error.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Namespace, new Type[] { typeof(object[]) });
        }

        static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            stream.ReadExactly(bytes);
            return bytes;
        }

        /// <summary>
        /// Reads a record size: 7 bits a byte, low group first, high bit set while more follows.
        /// </summary>
        static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int next = stream.ReadByte();
                if (next < 0)
                {
                    throw new EndOfStreamException();
                }
                size |= (next & 0x7F) << shift;
                if ((next & 0x80) == 0)
                {
                    return size;
                }
            }
        }

        static void WriteRecord(Stream stream, byte type, ArraySegment<byte> bytes)
        {
            List<byte> head = new List<byte> { type };
            int size = bytes.Count;
            do
            {
                head.Add((byte)((size & 0x7F) | (size > 0x7F ? 0x80 : 0)));
                size >>= 7;
            }
            while (size > 0);
            stream.Write(head.ToArray());
            stream.Write(bytes);
        }
    }
}
