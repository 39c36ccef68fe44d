/*
 * A minimal SMTP server on the loopback address. The constructor starts listening on a free port,
 * and a background loop serves one connection at a time, answering every command with a fixed
 * reply. Addresses from RCPT TO commands are collected until DATA, and the lines up to the lone
 * dot become the text of a recorded mail. Dispose stops the listener, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace BrideVik.Tests.Standard
{
    /// <summary>Stand-in for a mail server on 127.0.0.1: takes plain SMTP and keeps each mail's recipients and text.</summary>
    internal sealed class SmtpStandIn : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which the Port property reads back after Start.
        /// </summary>
        private readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);

        /// <summary>
        /// Entries are added under lock (Mails); each holds the joined recipients and the message
        /// text.
        /// </summary>
        public List<Tuple<string, string>> Mails { get; } = new List<Tuple<string, string>>();

        public int Port => ((IPEndPoint)m_Listener.LocalEndpoint).Port;

        public SmtpStandIn()
        {
            m_Listener.Start();
            // The accept loop is started without being awaited, and it serves connections one
            // after another.
            Task.Run(AcceptAsync);
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                // Stopping the listener makes the pending accept throw, which ends the loop.
                try { client = await m_Listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                using (client)
                using (var reader = new StreamReader(client.GetStream()))
                using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                {
                    writer.WriteLine("220 localhost");
                    // Recipients from several RCPT TO commands are joined with no separator, so
                    // two commands give both bracketed values back to back.
                    string recipients = "", line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Commands are matched without regard to case, but the recipient is cut
                        // from the original line after the 8 characters of RCPT TO:.
                        string command = line.ToUpperInvariant();
                        if (command.StartsWith("RCPT TO:"))
                            recipients += line.Substring(8).Trim();
                        if (command == "DATA")
                        {
                            writer.WriteLine("354 go ahead");
                            var text = new System.Text.StringBuilder();
                            // Reads message lines up to the single dot; lines that begin with a
                            // dot are kept exactly as sent.
                            while ((line = reader.ReadLine()) != null && line != ".")
                                text.AppendLine(line);
                            lock (Mails)
                                Mails.Add(Tuple.Create(recipients, text.ToString()));
                            // Reset so that the next mail on the same connection starts with no
                            // recipients.
                            recipients = "";
                            writer.WriteLine("250 queued");
                        }
                        else if (command == "QUIT")
                        {
                            writer.WriteLine("221 bye");
                            break;
                        }
                        else
                            writer.WriteLine("250 ok");
                    }
                }
            }
        }

        public void Dispose() => m_Listener.Stop();
    }
}
