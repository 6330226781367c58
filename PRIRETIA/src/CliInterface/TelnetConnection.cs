/*
 * Speaks Telnet over a TcpClient opened in the constructor. Login waits for prompts ending in a
 * colon and answers with the username and then the password. Output is gathered by _Read, which
 * drains the socket through ParseTelnet until the line falls quiet. With expect patterns, _Read
 * repeats those drains, pages through --More-- prompts and matches the last line until a pattern
 * fits or the tries run out. ParseTelnet strips Telnet commands and answers option requests.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace CliInterface
{
    class TelnetConnection : CliConnection
    {
        TcpClient tcpSocket;
        /// <summary>
        /// This is the poll interval in milliseconds: the idle sleep before output counts as
        /// finished, and the unit by which expect timeouts are turned into tries.
        /// </summary>
        int TimeOutMs = 100;

        public TelnetConnection(string Hostname, int Port)
        {
            tcpSocket = new TcpClient(Hostname, Port);
        }

        /// <summary>
        /// Re-reads while the output is only whitespace, up to ten more times, and throws when no
        /// colon prompt appears. The returned text is the password prompt; any output after the
        /// password is left for the next Read.
        /// </summary>
        public override string Login(string Username, string Password, int LoginTimeOutMs)
        {
            string cs;
            int r = Read(out cs, null, LoginTimeOutMs);
            for (int i = 0; i < 10; i++)
            {
                if (r == 0 && cs.TrimEnd() == "")
                {
                    r = Read(out cs, null, LoginTimeOutMs);
                }
            }

            if (cs.TrimEnd().EndsWith(":") == false)
            {
                throw new Exception("Failed to connect: no login prompt");
            }
            WriteLine(Username);
            r = Read(out cs, null, LoginTimeOutMs);

            if (cs.TrimEnd().EndsWith(":") == false)
            {
                throw new Exception("Failed to connect: no password prompt");
            }
            WriteLine(Password);
            return cs;
        }

        public override string LoginWithPasswordFile(string Username, string Filename, string FilenamePassword, int LoginTimeOutMs)
        {
            throw new Exception("Not supported");
        }

        public override void WriteLine(string cmd) => Write(cmd + "\n");

        /// <summary>
        /// Does nothing once the socket reports it is disconnected. Latin-1 maps chars 0–255
        /// one-to-one to bytes, and U+00FF is doubled so the peer reads 0xFF as data rather than as
        /// IAC.
        /// </summary>
        void Write(string cmd)
        {
            if (!tcpSocket.Connected) return;

            byte[] buf = Encoding.GetEncoding(28591).GetBytes(cmd.Replace("\u00FF", "\u00FF\u00FF"));
            tcpSocket.GetStream().Write(buf, 0, buf.Length);
        }

        /// <summary>
        /// These are the standard Telnet command byte values; IAC introduces each command.
        /// </summary>
        enum Verbs
        {
            WILL = 251,
            WONT = 252,
            DO = 253,
            DONT = 254,
            IAC = 255
        }

        enum Options
        {
            SGA = 3
        }

        /// <summary>
        /// Returns 0 for a plain read, the index of the matched expect pattern, or -1 on timeout.
        /// </summary>
        public override int Read(out string s, object expect = null, int expectTimeoutMs = 0)
        {
            StringBuilder readStr = new StringBuilder();
            int rc = _Read(readStr, expect, expectTimeoutMs);
            s = readStr.ToString();
            return rc;
        }

        /// <summary>
        /// expect is one pattern when it is a string, and otherwise a string array. Without expect,
        /// the loop returns 0 once a ParseTelnet pass gets nothing and no data arrives during the
        /// following sleep.
        /// </summary>
        int _Read(StringBuilder sb, object expect = null, int expectTimeoutMs = 0)
        {
            if (!tcpSocket.Connected) { throw new Exception("Connection closed"); }

            int successIndex = -1;
            int nTries = 0;

            List<string> expectedValues = null;
            if (expect != null)
            {
                expectedValues = new List<string>();
                if (expect.GetType() == typeof(string))
                {
                    expectedValues.Add(expect as string);
                }
                else
                {
                    foreach (var se in (expect as string[]))
                    {
                        expectedValues.Add(se);
                    }
                }
            }

            do
            {
                if (expect != null)
                {
                    StringBuilder strBuilder = new StringBuilder();
                    // Each try is a full plain read, so it lasts at least one quiet interval.
                    _Read(strBuilder);
                    string data = strBuilder.ToString();
                    // Patterns are tested only against the text after the final CR or LF of this
                    // burst.
                    int lastSeperator = Math.Max(data.LastIndexOf("\n"), data.LastIndexOf("\r"));
                    string lastLine = data;
                    if (lastSeperator >= 0)
                    {
                        lastLine = data.Substring(lastSeperator+1);
                    }

                    // check for More prompt
                    if (lastLine.LastIndexOf("--More--") >= 0)
                    {
                        // Drops the More prompt line (the whole burst when it is the prompt alone)
                        // and sends a space for the next page; the retry count resets so long paged
                        // output does not time out.
                        sb.Append(data.Substring(0, Math.Max(lastSeperator, 0)));
                        Write(" ");
                        nTries = 0;
                    }
                    else
                    {
                        sb.Append(data);

                        // try the expected values
                        for (int i = 0; i < expectedValues.Count; ++i)
                        {
                            // Patterns are unanchored regexes tried in order, and the first match
                            // wins.
                            Regex e = new Regex(expectedValues[i]);
                            if (e.Match(lastLine).Success)
                            {
                                successIndex = i;
                                break;
                            }
                        }

                        // timeout if nothing more is received
                        if (successIndex < 0)
                        {
                            // The timeout counts tries rather than elapsed time. With
                            // expectTimeoutMs 5000 the limit is 50, so the 51st burst without a
                            // match returns -1. Values under 100 fail on the first non-matching
                            // burst.
                            if (++nTries > expectTimeoutMs / TimeOutMs)
                            {
                                return -1;
                            }
                        }
                    }
                }
                // no expect value so parse input
                else if (ParseTelnet(sb))
                {
                    // if it parsed something, just keep going
                }
                // check for EOF
                else
                {
                    Thread.Sleep(TimeOutMs);
                    if (tcpSocket.Available == 0)
                    {
                        successIndex = 0;
                    }
                }
            } while (successIndex < 0);

            return successIndex;
        }

        public override void Close()
        {
            tcpSocket.Close();
        }

        public override bool IsConnected => tcpSocket.Connected;

        /// <summary>
        /// Returns true only if data characters were appended; a burst made only of commands
        /// returns false. Other commands after IAC are dropped. ReadByte blocks, so a command split
        /// across packets waits for its remaining bytes.
        /// </summary>
        bool ParseTelnet(StringBuilder sb)
        {
            bool gotChars = false;
            while (tcpSocket.Available > 0)
            {
                //read a character
                int c = tcpSocket.GetStream().ReadByte();
                if (c == -1) { continue; }
                if (c == (int)Verbs.IAC)   // handle telnet command 
                {
                    // read command
                    int command = tcpSocket.GetStream().ReadByte();
                    if (command != -1)
                    {
                        if (command >= (int)Verbs.WILL && command <= (int)Verbs.DONT)
                        {
                            int option = tcpSocket.GetStream().ReadByte();
                            if (option != -1)
                            {
                                // locally we refuse to fiddle with the 
                                // communication options
                                //
                                tcpSocket.GetStream().WriteByte((byte)Verbs.IAC);
                                // Suppress-go-ahead is accepted (DO gets WILL, anything else gets
                                // DO), and other options are refused. For example, IAC DO 24 is
                                // answered with IAC WONT 24.
                                if (option == (int)Options.SGA)
                                    tcpSocket.GetStream().WriteByte(command == (int)Verbs.DO ? (byte)Verbs.WILL : (byte)Verbs.DO);
                                else
                                    tcpSocket.GetStream().WriteByte(command == (int)Verbs.DO ? (byte)Verbs.WONT : (byte)Verbs.DONT);
                                tcpSocket.GetStream().WriteByte((byte)option);
                            }
                        }
                        else if (command == (int)Verbs.IAC)
                        {
                            // literal IAC = 255 escaped, so append char 255 to string
                            sb.Append((char)command);
                        }
                    }
                }
                else
                {
                    gotChars = true;
                    sb.Append((char)c);
                }
            }
            return gotChars;
        }
    }
}
