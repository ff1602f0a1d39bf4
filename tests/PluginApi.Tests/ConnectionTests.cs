namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Text;
    using Zalbevan.SimpleWebSocket;
    using Xunit;

    public class ConnectionTests
    {
        /// <summary>
        /// A text server. The "echo " and "event " prefixes let the test tell a response from an
        /// event.
        /// </summary>
        private class EchoServer : SimpleWebSocketServer
        {
            private readonly Int32 _port;

            public EchoServer(Int32 port) : base(Encoding.UTF8) => this._port = port;

            public override Boolean Start() => this.StartServer(this._port, "/echo", null);

            protected override String ProcessMessage(String message) => "echo " + message;

            /// <summary>
            /// A plain Send lands here, and the answer goes back as an event rather than as a
            /// response.
            /// </summary>
            protected override void ProcessEvent(String message) => this.SendEvent("event " + message);
        }

        // Binary, and answers every request with the default null reply.
        private class QuietServer : SimpleWebSocketServer
        {
            /// <summary>
            /// Port 0 here; the test connects to whatever Port reports after Start.
            /// </summary>
            public override Boolean Start() => this.StartServer(0, "/quiet", null);
        }

        [Fact]
        public void WebSocketClientAndServerExchangeRequestResponseAndEvent()
        {
            // EchoServer binds the exact port it is given, so a free one is picked first.
            var port = NetworkHelpers.GetFreeTcpPort();
            using (var server = new EchoServer(port))
            using (var client = new SimpleWebSocketClient())
            {
                Assert.True(server.Start());
                Assert.Equal(port, server.Port);
                var events = new BlockingCollection<String>();
                // Events arrive apart from the sending call, so they are queued and awaited with a
                // 5 s timeout.
                client.EventReceived += (s, e) => events.Add(Encoding.UTF8.GetString(e.Data));
                Assert.True(client.Connect($"ws://127.0.0.1:{port}/echo"));

                Assert.True(client.SendAndReceive("hello", out var response));
                Assert.Equal("echo hello", response);

                Assert.True(client.Send("ping"));
                Assert.True(events.TryTake(out var received, 5000));
                Assert.Equal("event ping", received);
            }
        }

        [Fact]
        public void WebSocketServerSendsAnEmptyReplyForANullOne()
        {
            using (var server = new QuietServer())
            using (var client = new SimpleWebSocketClient())
            {
                Assert.True(server.Start());
                Assert.True(client.Connect($"ws://127.0.0.1:{server.Port}/quiet"));
                Assert.True(client.SendAndReceive(new Byte[] { 1 }, out var response));
                // The null reply arrives as an empty payload, and SendAndReceive still succeeds.
                Assert.Empty(response);
            }
        }

        [Fact]
        public void NamedPipeServerAndClientExchangeRequestAndResponse()
        {
            // A fresh name per run keeps these pipes apart from those of other runs or parallel
            // tests.
            var name = "PluginApiTests" + Guid.NewGuid().ToString("N");
            using (var server = new NamedPipeServer(name))
            using (var client = new NamedPipeClient(name))
            {
                server.Start(request => "reply to " + request);
                // The client answers requests too; server.SendAndReceive below relies on this.
                client.Start(request => "client got " + request);

                // More clients than the server has pipe instances connect and leave with no
                // request, so each exchange ends in an error; the server still answers.
                for (var i = 0; i < 12; i++)
                {
                    // GetPipeName turns the logical name into the pipe name the server listens on.
                    using (var leaving = new System.IO.Pipes.NamedPipeClientStream(NamedPipeServer.GetPipeName(name)))
                    {
                        leaving.Connect(1000);
                    }
                    // Runs on a task with a 5 s wait, so a stuck server fails the test instead of
                    // hanging it.
                    var answered = System.Threading.Tasks.Task.Run(() => client.SendAndReceive("question", out var reply) && reply == "reply to question");
                    Assert.True(answered.Wait(5000) && answered.Result);
                }

                // More requests than the server has pipe instances.
                String response = null;
                for (var i = 0; i < 12; i++)
                {
                    Assert.True(client.SendAndReceive("question " + i, out response));
                    Assert.Equal("reply to question " + i, response);
                }
                // The opposite direction: the server asks and the client's handler answers.
                Assert.True(server.SendAndReceive("notice", out response));
                Assert.Equal("client got notice", response);
            }
        }
    }
}
