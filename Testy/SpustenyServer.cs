/*
 * Starts the real server once for the Server test collection and gives the tests helpers for
 * talking to it over TCP. The constructor points the working directory at the test output, where
 * the relative mapy paths resolve. It then runs the server's non-public Main on a background
 * thread and polls with connection tests until one succeeds. Posli opens a new connection for each
 * request, closes its sending side so the server sees the end of the request, and reads until the
 * server closes. VolnyPort supplies a port for tests that need a failed connection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using RalnoRo;
using Xunit;

namespace Testy
{
    /// <summary>
    /// Spustí server jeho vlastním Main na 127.0.0.1:1234 v adresáři testů, kde leží kopie mapy/.
    /// </summary>
    public class SpustenyServer
    {
        /// <summary>
        /// These relative paths match the ones the server returns, and they resolve only against
        /// the working directory set below.
        /// </summary>
        public static readonly string Mesto = Path.Combine("mapy", "Mesto");
        public static readonly string Budovy = Path.Combine(Mesto, "Budovy");
        public static readonly string Silnice = Path.Combine(Mesto, "Silnice");

        public SpustenyServer()
        {
            // This must happen before Main runs so that the server finds mapy in the test output.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            MethodInfo main = Assembly.Load("Server").GetType("Server.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            Thread vlakno = new Thread(() => main.Invoke(null, new object[] { new string[0] }));
            // A background thread does not keep the test process alive after the tests finish.
            vlakno.IsBackground = true;
            vlakno.Start();
            // With i running from 0, the filter lets up to 50 failures be retried at 100 ms
            // intervals; the 51st failure escapes, and the fixture and every test in the
            // collection fail.
            for (int i = 0; ; i++)
            {
                try
                {
                    // Any reply means the server is listening; the name does not have to be
                    // accepted.
                    Posli(RalnoRoProtokol.SendRequestConectionTest("x"));
                    return;
                }
                catch (SocketException) when (i < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Pošle požadavek serveru (prvních odeslatPredPauzou bajtů ještě před pauzou), ukončí
        /// odesílání a přečte odpověď až do uzavření spojení.
        /// </summary>
        public static byte[] Posli(byte[] pozadavek, int pauzaPredOdeslanim = 0, int odeslatPredPauzou = 0)
        {
            using (TcpClient klient = new TcpClient())
            {
                klient.Connect(IPAddress.Loopback, 1234);
                // With the default count of 0, nothing is written before the pause.
                klient.GetStream().Write(pozadavek, 0, odeslatPredPauzou);
                Thread.Sleep(pauzaPredOdeslanim);
                klient.GetStream().Write(pozadavek, odeslatPredPauzou, pozadavek.Length - odeslatPredPauzou);
                // Closing only the sending side marks the end of the request while the reply can
                // still be read; CopyTo returns once the server closes the connection.
                klient.Client.Shutdown(SocketShutdown.Send);
                MemoryStream odpoved = new MemoryStream();
                klient.GetStream().CopyTo(odpoved);
                return odpoved.ToArray();
            }
        }

        /// <summary>
        /// Port na 127.0.0.1, na kterém nic nenaslouchá.
        /// </summary>
        public static int VolnyPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Once the listener stops, nothing listens on the port, so connecting to it is
            // refused.
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// xUnit creates a single SpustenyServer and shares it among all classes in this collection, so
    /// the server starts only once.
    /// </summary>
    [CollectionDefinition("Server")]
    public class ServerKolekce : ICollectionFixture<SpustenyServer>
    {
    }
}
