// Stand-in for the maker's comm library (Dratavo.Comm.Protocol): the message base and its frame.
using System.Buffers.Binary;

namespace Dratavo.Comm.Protocol;

/// <summary>
/// A frame on the wire is [int32 length of the rest][int32 message type][payload], little-endian.
/// The base payload is empty: subclasses write and read their own fields after calling base.
/// </summary>
public class Message
{
    private const int MAX_FRAME_LENGTH = 64 * 1024 * 1024;

    public int Type { get; }

    public Message(int type)
    {
        Type = type;
    }

    /// <summary>
    /// Runs on the receiving side after DeserializePayload; the base has nothing to do.
    /// </summary>
    public virtual void Process()
    {
    }

    protected virtual void SerializePayload(DratavoStreamWriter writer)
    {
        // The type travels in the frame header, so the base payload writes nothing.
    }

    protected virtual void DeserializePayload(DratavoStreamReader reader)
    {
        // Mirrors SerializePayload: nothing to read.
    }

    public static void Write(Stream stream, Message message)
    {
        using var payload = new MemoryStream();
        using (var writer = new DratavoStreamWriter(payload))
        {
            message.SerializePayload(writer);
        }
        var header = new byte[2 * sizeof(int)];
        BinaryPrimitives.WriteInt32LittleEndian(header, sizeof(int) + (int)payload.Length);
        BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(sizeof(int)), message.Type);
        stream.Write(header);
        payload.WriteTo(stream);
        stream.Flush();
    }

    /// <summary>
    /// Reads one frame. Returns null for a type nobody registered (the frame is skipped); throws
    /// EndOfStreamException when the stream ends.
    /// </summary>
    public static Message? Read(Stream stream)
    {
        var header = new byte[sizeof(int)];
        stream.ReadExactly(header);
        var length = BinaryPrimitives.ReadInt32LittleEndian(header);
        if (length < sizeof(int) || length > MAX_FRAME_LENGTH)
        {
            throw new InvalidDataException($"bad frame length {length}");
        }
        var body = new byte[length];
        stream.ReadExactly(body);
        var message = MessageFactory.Create(BinaryPrimitives.ReadInt32LittleEndian(body));
        if (message != null)
        {
            using var reader = new DratavoStreamReader(new MemoryStream(body, sizeof(int), length - sizeof(int)));
            message.DeserializePayload(reader);
        }
        return message;
    }
}
