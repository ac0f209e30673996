using System.Collections.Concurrent;
using IPC;
using IPC.NamedPipes;

namespace XSight.Tests;

public class IpcTests
{
    [Fact]
    public async Task PipeServerAndClientExchangeMessagesAndServerAcceptsNextClient()
    {
        // A unique pipe name keeps parallel or repeated runs apart.
        var pipeName = "xsight-test-" + Guid.NewGuid().ToString("N");
        var serverReceived = new BlockingCollection<string>();
        var serverConnected = new BlockingCollection<bool>();
        using var server = new PipeServer(pipeName);
        server.MessageReceived += (_, e) => serverReceived.Add(e.message);
        server.MessengerConnected += (_, connected) => serverConnected.Add(connected);
        await server.StartOrConnect();

        var clientReceived = new BlockingCollection<string>();
        using (var client = new PipeClient(pipeName))
        {
            client.MessageReceived += (_, e) => clientReceived.Add(e.message);
            await client.StartOrConnect().WaitAsync(TIMEOUT);
            // Each wait is bounded by TIMEOUT; when the token cancels, Take throws instead of
            // hanging.
            Assert.True(serverConnected.Take(new CancellationTokenSource(TIMEOUT).Token));

            client.Send(IpcStrings.AGENT_STATUS_REQUEST_MSG);
            Assert.Equal(IpcStrings.AGENT_STATUS_REQUEST_MSG, Take(serverReceived));
            server.Send("{\"isConnected\":true}");
            server.Send("second");
            // Two-byte characters, one of them split by the 255-byte read.
            server.Send(new string('é', 200));
            // Messages arrive one by one and in send order.
            Assert.Equal("{\"isConnected\":true}", Take(clientReceived));
            Assert.Equal("second", Take(clientReceived));
            // 200 'é' make 400 UTF-8 bytes. Byte 255 is the first half of the 128th character, so
            // the split bytes must be joined across reads.
            Assert.Equal(new string('é', 200), Take(clientReceived));
        }

        // Disposing the client reports a disconnect, and the server then takes the next client.
        Assert.False(serverConnected.Take(new CancellationTokenSource(TIMEOUT).Token));
        using var nextClient = new PipeClient(pipeName);
        await nextClient.StartOrConnect().WaitAsync(TIMEOUT);
        Assert.True(serverConnected.Take(new CancellationTokenSource(TIMEOUT).Token));
        nextClient.Send(IpcStrings.CONNECT_MSG);
        Assert.Equal(IpcStrings.CONNECT_MSG, Take(serverReceived));
    }

    private static string Take(BlockingCollection<string> messages) =>
        messages.Take(new CancellationTokenSource(TIMEOUT).Token);

    [Fact]
    public void AgentCommandParseAndToString()
    {
        // The first word is the command and the rest are parameters; ToString joins them back.
        var command = AgentCommand.Parse("set-log-level Warning extra");
        Assert.Equal(IpcStrings.SET_LOG_LEVEL, command.command);
        Assert.Equal(new[] { "Warning", "extra" }, command.parameters);
        Assert.Equal("set-log-level Warning extra", command.ToString());

        // A bare command gives an empty parameter list.
        var bare = AgentCommand.Parse(IpcStrings.CONNECT_MSG);
        Assert.Empty(bare.parameters);
        Assert.Equal(IpcStrings.CONNECT_MSG, bare.ToString());
    }
}
