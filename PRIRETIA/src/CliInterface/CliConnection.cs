/*
 * Defines the contract for a command-line session: log in with a password or a password file,
 * write command lines, read output with an optional expect value and timeout, close, and report
 * connection state.
 */
using System.Net.Sockets;

namespace CliInterface
{
    public abstract class CliConnection
    {
        public abstract string Login(string Username, string Password, int LoginTimeOutMs);
        public abstract string LoginWithPasswordFile(string Username, string Filename, string FilenamePassword, int LoginTimeOutMs);
        public abstract void WriteLine(string cmd);
        public abstract int Read(out string s, object expect = null, int expectTimeoutMs = 0);
        public abstract void Close();
        public abstract bool IsConnected { get; }
    }
}
