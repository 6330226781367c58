/*
 * Runs the built EventLogRegistration and ProcessServices executables from the test output folder
 * and checks their exit codes and output. Environment pairs passed to Host.Run point the tools at
 * a temporary event log store or service state folder.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PRIRETIA.Tests
{
    public class ToolTests
    {
        static readonly string Tools = System.AppDomain.CurrentDomain.BaseDirectory;

        [Fact]
        public void EventLogRegistrationRegistersOnceThenSaysItWasRegistered()
        {
            // Registration is idempotent: the first run prints the success line, the second prints
            // the already-registered line, and both exit 0.
            var log = ("MONO_EVENTLOG_TYPE", "local:" + Host.TempFolder());
            Assert.Equal((0, "Successfully registered the event log.\n"), Host.Run(Path.Combine(Tools, "EventLogRegistration.exe"), "", log));
            Assert.Equal((0, "The event log was already registered.\n"), Host.Run(Path.Combine(Tools, "EventLogRegistration.exe"), "", log));
        }

        [Fact]
        public void ProcessesAreFoundAndStopped()
        {
            string exe = Path.Combine(Tools, "ProcessServices.exe");
            // Exit code 1 means found or done and 0 means not found. get and stop both match the
            // running sleep process, which must then exit within five seconds, and an unknown verb
            // also gives 0.
            using (Process sleeper = Process.Start("sleep", "60"))
            {
                Assert.Equal(1, Host.Run(exe, "get process sleep").Item1);
                Assert.Equal(1, Host.Run(exe, "stop process sleep").Item1);
                Assert.True(sleeper.WaitForExit(5000));
            }
            Assert.Equal(0, Host.Run(exe, "get process no-such-process").Item1);
            Assert.Equal(0, Host.Run(exe, "get unknown sleep").Item1);
        }

        [Fact]
        public void ServicesAreQueriedStoppedAndStarted()
        {
            string exe = Path.Combine(Tools, "ProcessServices.exe");
            string folder = Host.TempFolder();
            // Each service's state is a file named after it in the state folder. Stopping a
            // running service returns 1, stopping it again returns 0, and starting rewrites the
            // file to Running.
            File.WriteAllText(Path.Combine(folder, "Spooler"), "Running");
            var state = ("SERVICES_STATE_DIR", folder);

            Assert.Equal(1, Host.Run(exe, "getrunning service Spooler", state).Item1);
            Assert.Equal(0, Host.Run(exe, "getstopped service Spooler", state).Item1);
            Assert.Equal(1, Host.Run(exe, "stop service Spooler", state).Item1);
            Assert.Equal(1, Host.Run(exe, "getstopped service Spooler", state).Item1);
            Assert.Equal(0, Host.Run(exe, "stop service Spooler", state).Item1);
            Assert.Equal(1, Host.Run(exe, "start service Spooler", state).Item1);
            Assert.Equal("Running", File.ReadAllText(Path.Combine(folder, "Spooler")));
            // An unknown service answers false rather than crashing.
            Assert.Equal(0, Host.Run(exe, "getrunning service NoSuchService", state).Item1);
            Assert.Equal(0, Host.Run(exe, "start service NoSuchService", state).Item1);
        }
    }
}
