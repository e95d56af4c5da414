// Stand-in for the Kactus application server: serves IKNmPrcrdWCF over net.tcp on loopback, speaking the framing and
// the binary encoding that the WCF client's NetTcpBinding (SecurityMode.None) speaks, one Servicio a connection.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmPrcrdBD.ServiceReference;

namespace KNmPrcrdWCF
{
    public class Servidor : IDisposable
    {
        const String Ns = "http://kactus";
        readonly ConcurrentDictionary<String, Proveedor> proveedores = new ConcurrentDictionary<String, Proveedor>();
        readonly TcpListener listener;
        readonly int inactividad;

        Servidor(int puerto, int inactividad)
        {
            listener = new TcpListener(IPAddress.Loopback, puerto);
            this.inactividad = inactividad;
        }

        public int Puerto => ((IPEndPoint)listener.LocalEndpoint).Port;

        public static void Main(String[] args)
        {
            Servidor servidor = Iniciar(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 600);
            Console.WriteLine("net.tcp://localhost:" + servidor.Puerto + "/KNmPrcrdWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        // Starts serving on the port (0: any free one); a session that sends nothing for inactividad seconds is aborted.
        public static Servidor Iniciar(int puerto, int inactividad)
        {
            Servidor servidor = new Servidor(puerto, inactividad);
            servidor.listener.Start();
            new Thread(servidor.Aceptar) { IsBackground = true }.Start();
            return servidor;
        }

        public void Dispose()
        {
            listener.Stop();
        }

        void Aceptar()
        {
            try
            {
                while (true)
                {
                    TcpClient cliente = listener.AcceptTcpClient();
                    new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // Dispose stopped the listener.
            }
        }

        void Atender(TcpClient cliente)
        {
            using (cliente)
            {
                try
                {
                    cliente.ReceiveTimeout = inactividad * 1000;
                    cliente.NoDelay = true;
                    BinaryReader lector = new BinaryReader(cliente.GetStream());
                    BinaryWriter escritor = new BinaryWriter(cliente.GetStream());
                    String via = null;
                    // Preamble: version (00), mode (01), via (02), encoding (03), until its end (0C).
                    for (byte registro = lector.ReadByte(); registro != 0x0C; registro = lector.ReadByte())
                    {
                        if (registro == 0x02)
                        {
                            via = lector.ReadString();
                        }
                        else
                        {
                            // The message-framing protocol also has extensible-encoding (04) and
                            // upgrade-request (09) records, which carry a string; this loop reads
                            // every record other than via as one byte, or two for version, which
                            // covers the preamble that NetTcpBinding with SecurityMode.None and
                            // binary encoding sends.
                            lector.ReadBytes(registro == 0x00 ? 2 : 1);
                        }
                    }
                    if (new Uri(via).AbsolutePath != "/KNmPrcrdWCF")
                    {
                        escritor.Write((byte)0x08);
                        escritor.Write("http://schemas.microsoft.com/ws/2006/05/framing/faults/EndpointNotFound");
                        return;
                    }
                    escritor.Write((byte)0x0B);
                    MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                    BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                    Servicio servicio = new Servicio(proveedores);
                    // Sized envelopes (06) until the client's end (07).
                    while (lector.ReadByte() == 0x06)
                    {
                        Message peticion = encoder.ReadMessage(new ArraySegment<byte>(lector.ReadBytes(lector.Read7BitEncodedInt())), buffers);
                        ArraySegment<byte> respuesta = encoder.WriteMessage(Despachar(servicio, peticion), int.MaxValue, buffers);
                        escritor.Write((byte)0x06);
                        escritor.Write7BitEncodedInt(respuesta.Count);
                        escritor.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
                    }
                    escritor.Write((byte)0x07);
                }
                catch (IOException)
                {
                    // Inactivity, or the client went away: the session is aborted.
                    cliente.Client.LingerState = new LingerOption(true, 0);
                }
            }
        }

        static Message Despachar(Servicio servicio, Message peticion)
        {
            MethodInfo metodo = typeof(IKNmPrcrdWCF).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == peticion.Headers.Action);
            ParameterInfo[] parametros = metodo.GetParameters();
            Object[] valores = new Object[parametros.Length];
            Console.WriteLine(metodo.Name + " " + servicio.Usuario);
            Message respuesta;
            try
            {
                if (servicio.Usuario == null && metodo.Name != "ProgramLogin")
                {
                    throw new InvalidOperationException("La sesión no ha ingresado: llame primero a ProgramLogin");
                }
                XmlDictionaryReader cuerpo = peticion.GetReaderAtBodyContents();
                cuerpo.ReadStartElement(metodo.Name, Ns);
                foreach (ParameterInfo parametro in parametros.Where(p => !p.IsOut))
                {
                    valores[parametro.Position] = Serializador(parametro.ParameterType, parametro.Name).ReadObject(cuerpo);
                }
                Object resultado = metodo.Invoke(servicio, BindingFlags.DoNotWrapExceptions, null, valores, null);
                MemoryStream salida = new MemoryStream();
                using (XmlDictionaryWriter escritor = XmlDictionaryWriter.CreateTextWriter(salida))
                {
                    escritor.WriteStartElement(metodo.Name + "Response", Ns);
                    if (metodo.ReturnType != typeof(void))
                    {
                        Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                    }
                    foreach (ParameterInfo parametro in parametros.Where(p => p.ParameterType.IsByRef))
                    {
                        Serializador(parametro.ParameterType, parametro.Name).WriteObject(escritor, valores[parametro.Position]);
                    }
                    escritor.WriteEndElement();
                }
                respuesta = Message.CreateMessage(peticion.Version, metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction, XmlReader.Create(new MemoryStream(salida.ToArray())));
            }
            catch (Exception exc)
            {
                respuesta = Message.CreateMessage(peticion.Version, new FaultCode("Sender"), exc.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = peticion.Headers.MessageId;
            return respuesta;
        }

        static DataContractSerializer Serializador(Type tipo, String nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, new[] { typeof(Object[]) });
        }
    }
}
