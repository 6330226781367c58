/*
 * Runs a switch CLI session over an SSH shell stream: Login connects with a password and opens a
 * vt100 shell, WriteLine sends commands and Read collects the output. Read works in bursts from
 * ReadBurst, each ended by one 100 ms interval without new data, and the same interval is the unit
 * of the expect timeout. Close disposes the shell and the client, and IsConnected guards Read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Renci.SshNet;

namespace CliInterface
{
    /// <summary>
    /// Switch CLI session over an SSH shell, read and written as TelnetConnection does; Login makes the
    /// SSH connection with the password.
    /// </summary>
    class SshConnection : CliConnection
    {
        string host;
        int port;
        SshClient client;
        ShellStream shell;
        /// <summary>
        /// Poll interval in milliseconds for ReadBurst; Read also counts its expect timeout in
        /// these intervals.
        /// </summary>
        int TimeOutMs = 100;

        public SshConnection(string Hostname, int Port)
        {
            host = Hostname;
            port = Port;
        }

        public override string Login(string Username, string Password, int LoginTimeOutMs)
        {
            client = new SshClient(host, port, Username, Password);
            client.ConnectionInfo.Timeout = TimeSpan.FromMilliseconds(LoginTimeOutMs);
            client.Connect();
            // The shell is 132 columns by 24 rows, with a 4096-byte buffer.
            shell = client.CreateShellStream("vt100", 132, 24, 0, 0, 4096);
            return "";
        }

        public override string LoginWithPasswordFile(string Username, string Filename, string FilenamePassword, int LoginTimeOutMs)
        {
            throw new Exception("Not supported");
        }

        public override void WriteLine(string cmd) => shell.WriteLine(cmd);

        /// <summary>
        /// Without expect, reads until the shell stays idle for one poll interval; with expect, reads in
        /// such bursts until the last line matches a pattern, answering --More-- with a space.
        /// </summary>
        public override int Read(out string s, object expect = null, int expectTimeoutMs = 0)
        {
            if (!IsConnected) { throw new Exception("Connection closed"); }

            StringBuilder sb = new StringBuilder();
            // A single string and a string array are both treated as regular expressions and tried
            // in order; the index of the first one that matches is returned.
            List<string> expectedValues = (expect == null) ? new List<string>() : ((expect is string one) ? new List<string> { one } : new List<string>((string[])expect));
            int nTries = 0;

            while (true)
            {
                string data = ReadBurst();
                // The last line is the text after the final line break, e.g. "show ports\r\nsw1# "
                // gives "sw1# "; the patterns and the pager check look only at this line.
                int lastSeperator = Math.Max(data.LastIndexOf("\n"), data.LastIndexOf("\r"));
                string lastLine = data.Substring(lastSeperator + 1);

                if (expect != null && lastLine.Contains("--More--"))
                {
                    // Keeps the text before the pager line and drops the pager prompt itself; a
                    // burst with no line break adds nothing. Each page resets the try count.
                    sb.Append(data.Substring(0, Math.Max(lastSeperator, 0)));
                    shell.Write(" ");
                    nTries = 0;
                    continue;
                }

                sb.Append(data);
                if (expect == null)
                {
                    s = sb.ToString();
                    return 0;
                }
                for (int i = 0; i < expectedValues.Count; ++i)
                {
                    if (new Regex(expectedValues[i]).Match(lastLine).Success)
                    {
                        s = sb.ToString();
                        return i;
                    }
                }
                // Each unmatched burst counts as one poll interval: with expectTimeoutMs 500 the
                // limit is 5, so the sixth unmatched burst returns -1; with 0 the first unmatched
                // burst does.
                if (++nTries > expectTimeoutMs / TimeOutMs)
                {
                    s = sb.ToString();
                    return -1;
                }
            }
        }

        string ReadBurst()
        {
            StringBuilder sb = new StringBuilder();
            // Drains what has arrived, waits one interval, and repeats while more data came in, so
            // a burst can be empty when the shell was quiet.
            do
            {
                while (shell.DataAvailable)
                {
                    sb.Append(shell.Read());
                }
                Thread.Sleep(TimeOutMs);
            } while (shell.DataAvailable);
            return sb.ToString();
        }

        public override void Close()
        {
            // The shell is disposed before the client; both may be null when Login never ran.
            shell?.Dispose();
            client?.Dispose();
        }

        public override bool IsConnected => (client != null) && client.IsConnected;
    }
}
