/*
 * A minimal SMTP server on 127.0.0.1 that keeps the recipients and text of every message it is
 * given, for the notification tests.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LongTermDatabaseService.Tests;

/// <summary>
/// Listens from construction until Dispose; each DATA block becomes one entry in Messages, which
/// tests read after sending mail.
/// </summary>
public sealed class SmtpSink : IDisposable
{
    /// <summary>
    /// Port 0 lets the operating system choose a free port, and Port reads the chosen port after
    /// Start.
    /// </summary>
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);

    public ConcurrentQueue<(List<string> Recipients, string Text)> Messages { get; } = new();

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public SmtpSink()
    {
        _listener.Start();
        // The accept loop runs in the background and is not awaited, so the constructor returns at
        // once.
        _ = AcceptAsync();
    }

    private async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            // Dispose stops the listener, which makes the pending accept throw, and the loop then
            // ends.
            try { client = await _listener.AcceptTcpClientAsync(); }
            catch (ObjectDisposedException) { return; }
            catch (SocketException) { return; }
            // Each connection is served on its own task, so a slow client does not block new ones.
            _ = Task.Run(() => ServeAsync(client));
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        using var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
        await using var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
        await writer.WriteLineAsync("220 sink");
        var recipients = new List<string>();
        string line;
        while ((line = await reader.ReadLineAsync()) != null)
        {
            // Only the first word decides the command; any command not handled below, such as HELO
            // or MAIL, just gets 250.
            string command = line.Split(' ')[0].ToUpperInvariant();
            if (command == "DATA")
            {
                await writer.WriteLineAsync("354 end with .");
                var data = new StringBuilder();
                while ((line = await reader.ReadLineAsync()) is not (null or ".")) data.Append(line).Append("\r\n");
                // The recipients collected so far go with this message, and a new list starts for
                // the next message in the same session.
                Messages.Enqueue((recipients, Decode(data.ToString())));
                recipients = new List<string>();
            }
            else if (command == "RCPT")
            {
                // Takes the text after the colon and trims spaces and angle brackets, so "RCPT
                // TO:<x>" yields x.
                recipients.Add(line[(line.IndexOf(':') + 1)..].Trim(' ', '<', '>'));
            }
            else if (command == "QUIT")
            {
                await writer.WriteLineAsync("221 bye");
                return;
            }

            // Every command except QUIT gets 250, and for DATA this reply comes after the final
            // "." line.
            await writer.WriteLineAsync("250 ok");
        }
    }

    /// <summary>
    /// Headers, then the body, decoded when it was sent as Base64.
    /// </summary>
    private static string Decode(string data)
    {
        // Splits only at the first blank line, so blank lines inside the body stay in the body
        // part.
        var parts = data.Split("\r\n\r\n", 2);
        return parts[0].Contains("Content-Transfer-Encoding: base64")
            ? parts[0] + "\r\n\r\n" + Encoding.UTF8.GetString(Convert.FromBase64String(parts[1].Replace("\r\n", "")))
            : data;
    }

    public void Dispose() => _listener.Stop();
}
