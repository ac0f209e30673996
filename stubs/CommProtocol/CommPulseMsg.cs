// Stand-in for the maker's comm library (Dratavo.Comm.Protocol): the keep-alive message.
namespace Dratavo.Comm.Protocol;

/// <summary>
/// Sent by CommClient while PulseEnabled; the server answers each with one of its own.
/// </summary>
public class CommPulseMsg : Message
{
    public CommPulseMsg() : base(MessageType.COMM_PULSE)
    {
    }
}
