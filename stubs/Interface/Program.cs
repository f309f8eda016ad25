// Stand-in for the simulator interface, a host program that is not rebuilt here. Given a data folder
// and the command port, it writes each "Map.Field value" line from its input into the instrument's
// shared memory (the same files and layout as MemoryMap) and prints every UDP datagram it receives
// on the command port and on the value port (command port + 1).
using System;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

public static class Interface {
    public static void Main(string[] args) {
        if (args.Length < 2) {
            Console.Error.WriteLine("usage: Interface.exe <data folder> <command port>");
            Environment.Exit(2);
        }
        int commandPort = int.Parse(args[1]);
        Listen("command", commandPort);
        Listen("value", commandPort + 1);
        string line;
        while ((line = Console.ReadLine()) != null) {
            try {
                Write(args[0], line);
            } catch (Exception e) {
                Console.Error.WriteLine(e.Message);
            }
        }
    }

    private static void Listen(string label, int port) {
        UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        new Thread(() => {
            IPEndPoint from = null;
            while (true) {
                Console.WriteLine(label + ": " + Encoding.ASCII.GetString(client.Receive(ref from)));
            }
        }) { IsBackground = true }.Start();
    }

    /// <summary>Writes one "Map.Field value" line, e.g. "FlightData.VacuumHeadingPilot 90", into
    /// the map file of that name in the folder.</summary>
    public static void Write(string folder, string line) {
        string[] parts = line.Trim().Split(new[] {' '}, 2);
        string[] names = parts[0].Split('.');
        Type layout = typeof(MemoryMap.FlightData).Assembly.GetType("MemoryMap." + names[0] + "+Values", true);
        var field = layout.GetField(names[1]);
        if (field == null) {
            throw new ArgumentException("no field " + parts[0]);
        }
        string value = parts.Length > 1 ? parts[1] : "";
        byte[] bytes;
        if (field.FieldType == typeof(double)) {
            bytes = BitConverter.GetBytes(double.Parse(value, CultureInfo.InvariantCulture));
        } else {
            bytes = new byte[((MarshalAsAttribute)field.GetCustomAttributes(typeof(MarshalAsAttribute), false)[0]).SizeConst];
            Encoding.ASCII.GetBytes(value, 0, Math.Min(value.Length, bytes.Length - 1), bytes, 0);
        }
        using (MemoryMappedFile map = MemoryMappedFile.CreateFromFile(Path.Combine(folder, names[0]), FileMode.OpenOrCreate, null, Marshal.SizeOf(layout)))
        using (MemoryMappedViewAccessor view = map.CreateViewAccessor()) {
            view.WriteArray((long)Marshal.OffsetOf(layout, names[1]), bytes, 0, bytes.Length);
        }
    }
}
