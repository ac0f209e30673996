// Stand-in for the maker's comm library (Dratavo.Comm.Protocol): the TCP client of the XSight
// server, with keep-alive pulses.
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Comm.Protocol;

public delegate void ConnectedEventHandler(object sender, bool isConnected);

/// <summary>
/// Received frames are built by their registered type and Process()ed on the receive thread.
/// Connected is raised with true after a successful Connect and with false when the link is lost
/// or closed.
/// </summary>
public class CommClient : IDisposable
{
    private const int CONNECT_TIMEOUT_MS = 10000;
    private const int PULSE_INTERVAL_MS = 5000;
    // The link is dropped when nothing, not even a pulse answer, arrived for this many intervals.
    private const int PULSE_MISSED_LIMIT = 3;

    private Timer? pulseTimer;
    private long lastReceivedTicks;

    public DataLink DataLink { get; } = new();
    public bool PulseEnabled { get; set; }

    public event ConnectedEventHandler? Connected;

    public CommClient()
    {
        DataLink.Received += OnReceived;
        DataLink.Closed += OnClosed;
    }

    /// <summary>
    /// The agent passes no certificate; the link is plain TCP.
    /// </summary>
    public bool Connect(string host, ushort port, X509Certificate2? certificate)
    {
        Disconnect();
        var client = new TcpClient { NoDelay = true };
        Stream stream;
        try
        {
            if (!client.ConnectAsync(host, port).Wait(CONNECT_TIMEOUT_MS))
            {
                client.Dispose();
                return false;
            }
            stream = client.GetStream();
        }
        catch (Exception e) when (e is AggregateException or SocketException or IOException)
        {
            client.Dispose();
            return false;
        }

        lastReceivedTicks = Environment.TickCount64;
        DataLink.Open(client, stream);
        pulseTimer = new Timer(Pulse, null, PULSE_INTERVAL_MS, PULSE_INTERVAL_MS);
        Connected?.Invoke(this, true);
        return true;
    }

    public void Send(Message message)
    {
        DataLink.Send(message);
    }

    public void Disconnect()
    {
        DataLink.Close();
    }

    public void Dispose()
    {
        Connected = null;
        Disconnect();
        DataLink.Received -= OnReceived;
        DataLink.Closed -= OnClosed;
    }

    private void Pulse(object? state)
    {
        if (!PulseEnabled || !DataLink.IsConnected)
        {
            return;
        }
        if (Environment.TickCount64 - lastReceivedTicks > PULSE_MISSED_LIMIT * PULSE_INTERVAL_MS)
        {
            DataLink.Close();
            return;
        }
        DataLink.Send(new CommPulseMsg());
    }

    private void OnReceived(object? sender, Message message)
    {
        lastReceivedTicks = Environment.TickCount64;
        message.Process();
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        pulseTimer?.Dispose();
        pulseTimer = null;
        Connected?.Invoke(this, false);
    }
}
