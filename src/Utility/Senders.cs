using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Utility {
    /// <summary>Sends command texts to the simulator interface, one UDP datagram each. Its own
    /// endpoint is loopback, port 49100, until a panel's command line gives another.</summary>
    public static class CommandSender {
        public static IPAddress fq = IPAddress.Loopback;
        public static int fp = 49100;
        public static IPEndPoint fr = new IPEndPoint(fq, fp);

        public static void fs(string text) {
            Datagram.Send(text, fr);
        }
    }

    /// <summary>Sends new values to the simulator interface, one UDP datagram each, on the port one
    /// above the command port.</summary>
    public static class ValueSender {
        public static IPAddress af = IPAddress.Loopback;
        public static int ae = 49101;
        public static IPEndPoint ag = new IPEndPoint(af, ae);

        public static void ah(string text) {
            Datagram.Send(text, ag);
        }
    }

    internal static class Datagram {
        public static void Send(string text, IPEndPoint endPoint) {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            using (UdpClient client = new UdpClient()) {
                client.Send(bytes, bytes.Length, endPoint);
            }
        }
    }
}
