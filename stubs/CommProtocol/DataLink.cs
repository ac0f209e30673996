// Stand-in for the maker's comm library (Dratavo.Comm.Protocol): one open connection, used by
// CommClient and by a listening server alike.
using System.Net.Sockets;

namespace Dratavo.Comm.Protocol;

/// <summary>
/// Sends frames and runs a receive loop on its own thread. Closed is raised once per opened
/// connection, whether it was closed locally, by the peer or by an I/O error.
/// </summary>
public class DataLink
{
    private readonly object writeLock = new();
    private TcpClient? client;
    private Stream? stream;

    public string Name { get; set; } = "";
    public bool IsConnected => stream != null;

    public event EventHandler<Message>? Received;
    public event EventHandler? Closed;

    public void Open(TcpClient client, Stream stream)
    {
        lock (writeLock)
        {
            this.client = client;
            this.stream = stream;
        }
        new Thread(() => ReceiveLoop(stream)) { IsBackground = true, Name = Name }.Start();
    }

    /// <summary>
    /// Returns false when the link is down or the write fails; a failed write closes the link.
    /// </summary>
    public bool Send(Message message)
    {
        Stream? current;
        lock (writeLock)
        {
            current = stream;
            if (current == null)
            {
                return false;
            }
            try
            {
                Message.Write(current, message);
                return true;
            }
            catch (Exception e) when (e is IOException or ObjectDisposedException)
            {
            }
        }
        Close(current);
        return false;
    }

    public void Close()
    {
        Close(stream);
    }

    private void Close(Stream? which)
    {
        TcpClient? closing;
        lock (writeLock)
        {
            if (which == null || which != stream)
            {
                return;
            }
            closing = client;
            stream.Dispose();
            stream = null;
            client = null;
        }
        closing?.Dispose();
        Closed?.Invoke(this, EventArgs.Empty);
    }

    private void ReceiveLoop(Stream source)
    {
        try
        {
            while (true)
            {
                var message = Message.Read(source);
                if (message == null)
                {
                    continue;
                }
                try
                {
                    Received?.Invoke(this, message);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"{Name}: handling {message.GetType().Name} failed: {e}");
                }
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or ObjectDisposedException or InvalidDataException)
        {
        }
        Close(source);
    }
}
