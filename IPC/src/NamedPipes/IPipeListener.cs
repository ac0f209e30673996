/*
 * Callbacks through which a PipeIOHandler reports messages, disconnection and close to its owner.
 */
namespace IPC.NamedPipes
{
    interface IPipeListener
    {
        void OnMessageReceived(MessageReceivedEventArgs msg);
        void NotifyDisconnection();
        void OnClose();
    }
}
