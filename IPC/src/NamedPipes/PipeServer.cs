/*
 * Hosts a single-instance named pipe server that waits for one client at a time, hands the
 * connected stream to a PipeIOHandler and relays its callbacks as MessengerConnected and
 * MessageReceived events. On Windows the pipe is created in message mode with an access rule for
 * the Users group; elsewhere it is a byte-mode pipe. When a client leaves, the server disconnects
 * and waits for the next one on the same stream, while an IOException during the wait rebuilds
 * everything through Init. Stop cancels the shared token, which ends the read loop and blocks
 * further waits.
 */
using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.Versioning;
using System.Diagnostics.CodeAnalysis;
using System.IO;


namespace IPC.NamedPipes
{
    /// <summary>
    /// Adapter class for the <see cref="System.IO.Pipes.NamedPipeServerStream"/> 
    /// </summary>
    public sealed class PipeServer :  IMessengerIpc, IPipeListener
    {
        bool disposed;
        private string pipeName;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler<bool> MessengerConnected;

        /// <summary>
        /// Replaced by each Init call, together with the stream and the handler that uses its
        /// token.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        private NamedPipeServerStream serverStream { get; set; }
        private PipeIOHandler ioHandler;
       
        public PipeServer(string pipeName) 
        {
            this.pipeName = pipeName;

            Init();
        }

        private void Init()
        {
            if (!OperatingSystem.IsWindows())
            {
                // Off Windows a pipe has no ACL and no message mode: it is byte mode and each
                // message ends with '\n'.
                cancellationTokenSource = new CancellationTokenSource();
                // One allowed instance: only one server with this name can exist at a time.
                serverStream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                ioHandler = new PipeIOHandler(serverStream, this, cancellationTokenSource.Token);
                return;
            }
            PipeSecurity pipeSecurity = new PipeSecurity();

            cancellationTokenSource = new CancellationTokenSource();

            // Grants the local Users group read and write access, so processes running as ordinary
            // users can connect.
            pipeSecurity.AddAccessRule(new PipeAccessRule("Users", PipeAccessRights.ReadWrite, AccessControlType.Allow));

            serverStream = NamedPipeServerStreamAcl.Create(pipeName,
                                                PipeDirection.InOut,
                                                1,
                                                PipeTransmissionMode.Message,
                                                PipeOptions.Asynchronous,
                                                0,
                                                0,
                                                pipeSecurity);

            ioHandler = new PipeIOHandler(serverStream, this, cancellationTokenSource.Token);
        }
        #region Control Methods

        /// <summary>
        /// Returns at once; the client connection happens in the background and is signalled by
        /// MessengerConnected(true).
        /// </summary>
        public Task StartOrConnect()
        {
            Start();

            return Task.CompletedTask;
        }

        private void Start()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("PipeServer");
            }
            // If the token is already cancelled, the wait never starts.
            Task.Run(WaitForConnectionAsync, cancellationTokenSource.Token);
        }

        private async void WaitForConnectionAsync()
        {
            try
            {
                // Cancellation through Stop ends the wait quietly; an IOException here rebuilds
                // the server.
                await serverStream.WaitForConnectionAsync(cancellationTokenSource.Token);
                ConnectionCallback();
            }
            catch (OperationCanceledException)
            {
            }
            catch (IOException)
            {
                // The old stream must be released before Init creates a new one, because only one
                // instance of the name is allowed; disposed is then reset so ConnectionCallback
                // and Send work with the new stream.
                Dispose();
                Init();
                disposed = false;
                await Task.Run(WaitForConnectionAsync, cancellationTokenSource.Token);
            }
        }
     
        private void ConnectionCallback()
        {
            // A connection that completes after Dispose is ignored, so no events fire on a
            // disposed server.
            if (disposed)
            {
                return;
            }

            MessengerConnected?.Invoke(this, true);
            ioHandler.StartReceiver();
        }

        /// <summary>
        /// Called by the handler on a zero-byte read; disconnecting makes IsConnected false, so the
        /// handler's loop then calls OnClose unless the token was cancelled.
        /// </summary>
        public void NotifyDisconnection()
        {
            if (serverStream.IsConnected)
            {
                serverStream.Disconnect();
            }
        }
        /// <summary>
        /// After Disconnect the same server stream can accept a new client, so waiting restarts
        /// without rebuilding it.
        /// </summary>
        public void OnClose()
        {
            MessengerConnected?.Invoke(this, false);
            Task.Run(WaitForConnectionAsync, cancellationTokenSource.Token);
        }
        /// <summary>
        /// Only cancels; the stream is released by Dispose, and no reconnect wait can start after
        /// this.
        /// </summary>
        public void Stop()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(typeof(PipeServer).Name);
            }
            cancellationTokenSource.Cancel();
        }

        #endregion

        #region Public Methods

     
        public void Send(string message)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(typeof(PipeServer).Name);
            }
            ioHandler.Send(message);
        }

        #endregion

        #region MessageReceived Callback

        public void OnMessageReceived(MessageReceivedEventArgs e)
        {
            MessageReceived?.Invoke(this, e);
        }



        #endregion

        #region IDisposable

        /// <summary>
        /// The early return is needed because Stop throws once disposed; cancelling before
        /// disposing the stream ends the pending wait and reads first.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            Stop();
            cancellationTokenSource.Dispose();
            serverStream.Dispose();
            disposed = true;
        }

        #endregion
    }
}
