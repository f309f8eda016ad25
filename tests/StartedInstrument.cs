using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using PerpetuumSoft.Instrumentation.Model;
using PerpetuumSoft.Instrumentation.Windows.Forms;
using Utility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The instrument as Program starts it, standalone, with its data folder in a new temporary folder,
/// the interface's endpoints on loopback sockets of the test, and its timers' ticks driven by hand.
/// </summary>
public sealed class StartedInstrument : IDisposable {
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "hsi-test-" + Guid.NewGuid().ToString("N"));
    public readonly InstrumentForm Form;
    private readonly UdpClient commands = Receiver(), values = Receiver();

    /// <summary>Starts the instrument with the given "Section.Key=value" entries in its ini file.</summary>
    public StartedInstrument(params string[] ini) {
        Directory.CreateDirectory(Folder);
        ApplicationSettings.dataFilePath = Folder;
        CommandSender.fp = ((IPEndPoint)commands.Client.LocalEndPoint).Port;
        ValueSender.ae = ((IPEndPoint)values.Client.LocalEndPoint).Port;
        Form = new InstrumentForm();
        foreach (string entry in ini) {
            string[] parts = entry.Split(new[] { '.', '=' }, 3);
            IniFiles.WriteInstrumentIni(parts[0], parts[1], parts[2]);
        }
        Form.Show();
    }

    public Widget Widget => (Widget)Form.Controls[0];

    public Element Element(string name) => Widget.Instrument.GetObject(name);

    public double Value(string name) => ((Slider)Element(name)).Value;

    public ToolStripItem MenuItem(string text) {
        foreach (ToolStripItem item in Form.Controls[0].ContextMenuStrip.Items) {
            if (item.Text == text) {
                return item;
            }
        }
        return null;
    }

    /// <summary>Writes "Map.Field value" lines into shared memory, as the interface does.</summary>
    public void Feed(params string[] lines) {
        foreach (string line in lines) {
            Interface.Write(Folder, line);
        }
    }

    /// <summary>One read of shared memory, then animation ticks, by default as many as a move takes.</summary>
    public void ReadAndAnimate(int ticks = 5) {
        Call("ReadTimer_Tick", null, EventArgs.Empty);
        for (int i = 0; i < ticks; i++) {
            Call("AnimationTimer_Tick", null, EventArgs.Empty);
        }
    }

    public object Call(string method, params object[] args) {
        try {
            return typeof(InstrumentForm).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Form, args);
        } catch (TargetInvocationException e) {
            throw e.InnerException;
        }
    }

    /// <summary>Presses, moves or releases the left button, or turns the wheel, on the widget at a point.</summary>
    public void Mouse(string action, int x, int y, int delta = 0) {
        typeof(Control).GetMethod("OnMouse" + action, BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(Widget, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, delta) });
    }

    /// <summary>The next command and value datagrams the instrument sent, or null after a second.</summary>
    public string Command() => Receive(commands);

    public string SentValue() => Receive(values);

    public static UdpClient Receiver(int port = 0) {
        UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        client.Client.ReceiveTimeout = 1000;
        return client;
    }

    public static string Receive(UdpClient client) {
        IPEndPoint from = null;
        try {
            return Encoding.ASCII.GetString(client.Receive(ref from));
        } catch (SocketException) {
            return null;
        }
    }

    public void Dispose() {
        Form.Dispose();
        commands.Close();
        values.Close();
        Directory.Delete(Folder, true);
    }
}
