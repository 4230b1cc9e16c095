/*
 * Checks mail sending through ConfiguredDomain in two ways. One test starts a local Python
 * debugging SMTP server, sends a message and polls the server's captured output for the headers
 * and body. The other sends with nothing listening and expects true. StartSmtpServer returns only
 * once the port accepts connections, and the caller owns the returned process and must kill it.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace CommonCS.Tests
{
    public class MailTests
    {
        /// <summary>
        /// Python's smtpd, printing what it receives, on the port the tests' App.config names.
        /// </summary>
        static Process StartSmtpServer(StringBuilder sbOutput)
        {
            Process p = new Process();
            // -u keeps Python's output unbuffered, so each printed line reaches OutputDataReceived
            // as soon as it is written, and -W ignore keeps warnings off the streams.
            p.StartInfo = new ProcessStartInfo("python3", "-u -W ignore -m smtpd -n -c DebuggingServer 127.0.0.1:48925")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // The handler runs on another thread than the test, so appends are locked on the
            // builder itself.
            p.OutputDataReceived += (o, e) => { lock (sbOutput) sbOutput.AppendLine(e.Data); };
            // Standard error is read and thrown away, so a full error pipe cannot stall the
            // server.
            p.ErrorDataReceived += (o, e) => { };
            p.Start();
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            // Polls for about 10 seconds (100 tries, 100 ms apart); a successful connect proves
            // the server is listening, and the probe connection is closed at once.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 48925)) return p;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // The server never accepted a connection, so it is killed before the test fails.
            p.Kill();
            throw new Exception("The SMTP server did not start");
        }

        [Fact]
        public void MailIsDeliveredToTheConfiguredServer()
        {
            StringBuilder sb = new StringBuilder();
            Process smtp = StartSmtpServer(sb);
            try
            {
                ConfiguredDomain.Run(d => d.eMail("alerts@example.com", "owner@example.com", "Price alert", "ABC crossed 45.50"));
                // Delivery is not finished when eMail returns, so the test waits up to 10 seconds
                // for the server to print its end-of-message marker.
                Stopwatch sw = Stopwatch.StartNew();
                while (!sb.ToString().Contains("END MESSAGE") && sw.ElapsedMilliseconds < 10000)
                    Thread.Sleep(100);
                string sMessage = sb.ToString();
                Assert.Contains("Subject: Price alert", sMessage);
                Assert.Contains("To: owner@example.com", sMessage);
                Assert.Contains("From: alerts@example.com", sMessage);
                Assert.Contains("ABC crossed 45.50", sMessage);
            }
            finally
            {
                // Killed in finally so the port is freed for the next run even when an assertion
                // fails.
                smtp.Kill();
                smtp.WaitForExit();
            }
        }

        /// <summary>
        /// With no server on the configured port, the send fails inside eMail, yet the call still
        /// returns true, so the failure is not thrown to the caller.
        /// </summary>
        [Fact]
        public void FailedSendingIsSwallowed()
        {
            // Nothing listens on the configured port.
            Assert.True(ConfiguredDomain.Run(d => d.eMail("alerts@example.com", "owner@example.com", "Price alert", "lost")));
        }
    }
}
