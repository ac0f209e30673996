/*
 * Connects as a client to a named pipe on the local machine and exchanges strings through a
 * PipeIOHandler, which calls back into this class through IPipeListener. StartOrConnect must run
 * before Send: it connects, raises MessengerConnected(true), switches to message mode on Windows
 * and starts the receive loop. Received messages surface as MessageReceived, and a lost connection
 * as MessengerConnected(false). The cancellation token is shared with the handler, so Stop ends
 * its reads and writes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO.Pipes;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;

namespace IPC.NamedPipes
{
    /// <summary>
    /// Writes and Reads strings over the handle of a named pipe
    /// </summary>
    public sealed class PipeClient : IMessengerIpc, IPipeListener
    {
        /// <summary>
        /// Its token is handed to the handler, so cancelling it stops the receive loop and aborts
        /// pending reads and writes.
        /// </summary>
        private readonly CancellationTokenSource tokenSource = new CancellationTokenSource();
        private readonly PipeIOHandler ioHandler;
        private bool disposed;
        /// <summary>
        /// Set once a zero-byte read has been reported, so OnClose can tell whether the false event
        /// was already raised.
        /// </summary>
        private bool disconnectNotified;

        public PipeClient(string pipeName)
        {
            // "." means the local machine; the asynchronous option lets reads and writes honour
            // the cancellation token.
            clientStream = new NamedPipeClientStream(".",
                                                     pipeName,
                                                     PipeDirection.InOut,
                                                     PipeOptions.Asynchronous);
            ioHandler = new PipeIOHandler(clientStream, this, tokenSource.Token);
        }

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler<bool> MessengerConnected;

        private NamedPipeClientStream clientStream { get; set; }

        public async Task StartOrConnect()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(typeof(PipeClient).Name);
            }

            // Waits without a timeout until a server with this name accepts the connection.
            await clientStream.ConnectAsync();
            MessengerConnected?.Invoke(this, true);
            // ReadMode can only be set once the pipe is connected; message mode makes
            // IsMessageComplete mark each message's end for the handler.
            if (OperatingSystem.IsWindows())
                clientStream.ReadMode = PipeTransmissionMode.Message;

            // Not awaited, so StartOrConnect returns while the receive loop keeps running in the
            // background.
            ioHandler.StartReceiver();
            
        }

        public void Send(string message)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(typeof(PipeClient).Name);
            }
            ioHandler.Send(message);
        }

        /// <summary>
        /// Only cancels the token; the stream stays open until Dispose.
        /// </summary>
        public void Stop()
        {
            tokenSource.Cancel();
        }

        public void OnMessageReceived(MessageReceivedEventArgs e)
        {
            MessageReceived?.Invoke(this, e);
        }
        /// <summary>
        /// Called by the handler when a read returns zero bytes.
        /// </summary>
        public void NotifyDisconnection()
        {
            disconnectNotified = true;
            MessengerConnected?.Invoke(this, false);
        }

        /// <summary>
        /// A disconnect that NotifyDisconnection has already reported is not reported again.
        /// </summary>
        public void OnClose()
        {
            if (!disconnectNotified)
                MessengerConnected?.Invoke(this, false);
        }
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag follows the standard dispose pattern; the stream is released only on
        /// an explicit Dispose call.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    clientStream.Dispose();
                }
                disposed = true;
            }
        }

        #endregion
    }
}
