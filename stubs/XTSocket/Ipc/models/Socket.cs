// Stand-in for the maker's smart-battery socket library (Dratavo.XTSocket): a discovered socket.
namespace Dratavo.XTSocket.Ipc.models;

public class Socket
{
    public Socket(string progId, string type, string host, string name)
    {
        ProgId = progId;
        Type = type;
        Host = host;
        Name = name;
    }

    public string ProgId { get; }

    public string Type { get; }

    public string Host { get; }

    public string Name { get; }
}
