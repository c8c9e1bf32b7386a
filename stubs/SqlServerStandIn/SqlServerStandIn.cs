// A plain stand-in for SQL Server, not a server: SQL Server does not run on these machines.
// It speaks just enough TDS on 127.0.0.1 for Microsoft.Data.SqlClient to log in and send
// statements, records each statement, checks it with the T-SQL parser, and answers with no rows.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace VelraTix.Sql
{
    /// <summary>
    /// A loopback TDS listener standing in for SQL Server: it accepts any login, records each
    /// statement, answers one that does not parse with an ERROR and everything else with no rows.
    /// </summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        private static readonly byte[] PreloginReply = { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 0x10, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02 };
        private static readonly byte[] LoginReply = new byte[] { 0xAD, 0x18, 0x00, 0x01, 0x74, 0x00, 0x00, 0x04, 0x07 }
            .Concat(Encoding.Unicode.GetBytes("StandIn"))
            .Concat(new byte[] { 0x10, 0x00, 0x07, 0xD0, 0xE3, 0x08, 0x00, 0x07, 0x05, 0x09, 0x04, 0xD0, 0x00, 0x34, 0x00 })
            .Concat(Done(0xFD, 0)).ToArray();

        private readonly TcpListener listener;
        private readonly List<string> statements = new List<string>();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly Action<string> onStatement;

        public SqlServerStandIn(int port, Action<string> onStatement = null)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            this.onStatement = onStatement;
            Task.Run(AcceptLoop);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public IReadOnlyList<string> Statements
        {
            get { lock (statements) return statements.ToArray(); }
        }

        public void Dispose()
        {
            listener.Stop();
            lock (clients) clients.ForEach(client => client.Dispose());
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                lock (clients) clients.Add(client);
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            try
            {
                while (true)
                {
                    var (type, message) = ReadMessage(stream);
                    // Any login gets the same success reply whatever the user and password, unlike
                    // SQL Server, which checks them.
                    var reply = type switch
                    {
                        0x12 => PreloginReply,
                        0x10 => LoginReply,
                        0x01 => Answer(Encoding.Unicode.GetString(message[Headers(message)..]), 0xFD),
                        0x03 => Answer(RpcStatement(message), 0xFE),
                        0x06 => Done(0xFD, 0x20),
                        _ => Done(0xFD, 0)
                    };
                    var header = new byte[] { 0x04, 0x01, (byte)((reply.Length + 8) >> 8), (byte)(reply.Length + 8), 0, 0, 1, 0 };
                    stream.Write(header.Concat(reply).ToArray());
                }
            }
            catch (Exception)
            {
                client.Dispose();
            }
        }

        private static (byte Type, byte[] Message) ReadMessage(NetworkStream stream)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(body);
                message.Write(body);
            }
            while ((header[1] & 0x01) == 0);
            return (header[0], message.ToArray());
        }

        private static int Headers(byte[] message) => BitConverter.ToInt32(message, 0);

        private static string RpcStatement(byte[] message)
        {
            var at = Headers(message);
            int nameLength = BitConverter.ToUInt16(message, at);
            if (nameLength != 0xFFFF)
                return "EXEC " + Encoding.Unicode.GetString(message, at + 2, nameLength * 2);
            at += 6;
            at += 1 + message[at] * 2 + 1;
            var large = message[at] == 0x63;
            at += large ? 1 + 4 + 5 : 1 + 2 + 5;
            var length = large ? BitConverter.ToInt32(message, at) : BitConverter.ToUInt16(message, at);
            return Encoding.Unicode.GetString(message, at + (large ? 4 : 2), length);
        }

        private byte[] Answer(string statement, byte doneToken)
        {
            lock (statements) statements.Add(statement);
            onStatement?.Invoke(statement);
            // Statements are only parsed, never run. Nothing is created, and each valid statement
            // gets a bare done with no result set, so a COUNT(*) check gets a null scalar instead
            // of the count SQL Server would return.
            new TSql160Parser(true).Parse(new StringReader(statement), out var errors);
            if (errors.Count == 0)
                return Done(doneToken, 0);
            var error = new MemoryStream();
            var text = errors[0].Message;
            error.Write(BitConverter.GetBytes(102));
            error.Write(new byte[] { 1, 16 });
            error.Write(BitConverter.GetBytes((ushort)text.Length));
            error.Write(Encoding.Unicode.GetBytes(text));
            error.Write(new byte[] { 0, 0 });
            error.Write(BitConverter.GetBytes(errors[0].Line));
            var body = error.ToArray();
            return new byte[] { 0xAA }.Concat(BitConverter.GetBytes((ushort)body.Length)).Concat(body).Concat(Done(doneToken, 0x02)).ToArray();
        }

        private static byte[] Done(byte token, byte status)
        {
            var done = new byte[13];
            done[0] = token;
            done[1] = status;
            return done;
        }
    }
}
