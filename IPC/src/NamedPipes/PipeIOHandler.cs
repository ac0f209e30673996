/*
 * Runs the read loop and the writes for one connected pipe stream, decoding bytes as UTF-8 and
 * reporting each complete message, a zero-byte read or a closed pipe to its IPipeListener owner.
 * Message boundaries come from the pipe's message mode on Windows and from a '\n' terminator
 * elsewhere, matching what Send writes. The owner's cancellation token ends the loop and aborts
 * pending reads and writes.
 */
using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using System.Text;

namespace IPC.NamedPipes
{
    internal class PipeIOHandler
    {
        readonly IPipeListener pipeListener;
        readonly PipeStream stream;

        readonly CancellationToken token;
        /// <summary>
        /// Reads are capped at MAX_READ_SIZE bytes, so the buffers hold far more than one read
        /// needs, and the char array can take the decoded output of any single read.
        /// </summary>
        const int BUFFER_SIZE = 8125;
        const int MAX_READ_SIZE = 255;
        
       
        public PipeIOHandler(PipeStream stream, IPipeListener pipeListener, CancellationToken token)
        {
            this.stream = stream;
            this.pipeListener = pipeListener;
            this.token = token;
        }

        public async Task StartReceiver()
        {
            byte[] buffer = new byte[PipeIOHandler.BUFFER_SIZE];
            char[] chars = new char[PipeIOHandler.BUFFER_SIZE];
            // The decoder keeps the bytes of a character split across two reads for the next one.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            StringBuilder message = new StringBuilder();

  
            while (!token.IsCancellationRequested)
            {
                // Zero means end of stream, a cancelled read or a read on a pipe that cannot be
                // read; all three end the loop the same way.
                int bytesRead = await ReadAsync(buffer);
                if (bytesRead <= 0)
                {
                    pipeListener.NotifyDisconnection();
                    break;
                }
                message.Append(chars, 0, decoder.GetChars(buffer, 0, bytesRead, chars, 0));

                // Off Windows the pipe is in byte mode and each message ends with '\n'.
                int end;
                // After a read of "ab\ncd" this raises "ab" and keeps "cd" until the rest arrives;
                // empty segments such as those from "\n\n" are skipped because
                // MessageReceivedEventArgs rejects empty strings.
                while (!OperatingSystem.IsWindows() && (end = message.ToString().IndexOf('\n')) >= 0)
                {
                    if (end > 0)
                        pipeListener.OnMessageReceived(new MessageReceivedEventArgs(message.ToString(0, end)));
                    message.Remove(0, end + 1);
                }

                // A Windows message longer than 255 bytes spans several reads and is appended
                // piece by piece until IsMessageComplete reports its last byte.
                if (OperatingSystem.IsWindows() && stream.IsMessageComplete)
                {
                    pipeListener.OnMessageReceived(new MessageReceivedEventArgs(message.ToString()));
                    message.Clear();
                }

                if (!stream.IsConnected)
                {
                    break;
                }
            }

            // Close is reported only when the pipe dropped on its own; after the owner cancels, no
            // close callback is made.
            if (!stream.IsConnected && !token.IsCancellationRequested)
            {
                pipeListener.OnClose();
            }

        }

        
        private async Task<int> ReadAsync(byte[] buffer)
        {
           int bytesRead;

            try
            {
                // Slices the buffer to MAX_READ_SIZE so one read never returns more than 255
                // bytes.
                bytesRead = await stream.ReadAsync(buffer.AsMemory(0, PipeIOHandler.MAX_READ_SIZE), token);
                
            }
            catch (OperationCanceledException)
            {
                bytesRead = 0;
            }
            catch (InvalidOperationException)
            {
                bytesRead = 0;
            }

            return bytesRead;
        }

        public void Send(string msg)
        {
            // The newline is added only off Windows, to match the receiver's framing; a message
            // that itself contains '\n' arrives there as several messages.
            byte[] bytes = Encoding.UTF8.GetBytes(OperatingSystem.IsWindows() ? msg : msg + "\n");
            if (stream.IsConnected)
            {
                // Not awaited, so Send returns before the write completes; when the pipe is not
                // connected the message is silently dropped.
                WriteAsync(bytes, 0, bytes.Length);
            }
        }

        private async Task WriteAsync(byte[] msg, int offset, int count)
        {

            try
            {
                // Cancellation of the shared token ends a pending write without raising an error.
                await stream.WriteAsync(msg.AsMemory(offset, count), token);
            }
            catch (OperationCanceledException)
            {
            }
        }
       
    }

}
