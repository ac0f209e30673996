// Stand-in for the maker's comm library (Dratavo.Comm.Protocol): registry of receivable messages.
namespace Dratavo.Comm.Protocol;

/// <summary>
/// Maps a message type id to the class received frames of that id are built as. Frames of an
/// unregistered id are skipped.
/// </summary>
public static class MessageFactory
{
    private static readonly Dictionary<int, Type> TYPES = new();

    /// <summary>
    /// The id is read from a parameterless instance. With replace false an earlier registration of
    /// the same id is kept.
    /// </summary>
    public static void Register(Type messageClass, bool replace)
    {
        var message = (Message)Activator.CreateInstance(messageClass)!;
        lock (TYPES)
        {
            if (replace || !TYPES.ContainsKey(message.Type))
            {
                TYPES[message.Type] = messageClass;
            }
        }
    }

    public static Message? Create(int type)
    {
        Type? messageClass;
        lock (TYPES)
        {
            TYPES.TryGetValue(type, out messageClass);
        }
        return messageClass == null ? null : (Message)Activator.CreateInstance(messageClass)!;
    }
}
