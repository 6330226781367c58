/*
 * Test helpers that act as the host program. They put a signed-in user, roles, cameras and switch
 * items into the in-memory SDK singletons, run project programs under Mono, start a SwitchStandIn
 * process under dotnet, and pump the Windows Forms loop while waiting. Everything is saved through
 * Configuration.Instance, so each test sees what earlier tests in the same process stored. Turning
 * off parallel runs keeps those singletons, the process-wide MONO_EVENTLOG_TYPE variable and the
 * address counter from being used by two tests at once. The event log folder is created only once
 * per run, the first time its Value is read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Login;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRIRETIA.Tests
{
    /// <summary>Plays the host: the signed-in user, roles, cameras; and runs programs and the switch stand-in.</summary>
    static class Host
    {
        /// <summary>
        /// Walks up from the test binaries' folder to the folder that holds PRIRETIA.slnx. The
        /// SwitchStandIn path is built from this root.
        /// </summary>
        public static readonly string Root = FindRoot();
        static int nextAddress = 10;

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // At the file system root GetDirectoryName returns null and Path.Combine then throws.
            // A run outside the solution tree therefore ends in an exception instead of looping
            // forever.
            while (!File.Exists(Path.Combine(dir, "PRIRETIA.slnx")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public static void SignIn(string user, params string[] roleIds)
        {
            var settings = new LoginSettings { UserName = user };
            settings.GroupMemberShip.AddRange(roleIds);
            // Keyed by the master site's server, so each SignIn replaces the user that any earlier
            // test signed in.
            LoginSettingsCache.SetLoginSettings(EnvironmentManager.Instance.MasterSite, settings);
        }

        public static void AddRole(string name, string id)
        {
            var roles = new RoleFolder().Roles;
            // Roles is one static list shared by every RoleFolder, so the id check keeps repeated
            // calls from adding the same role twice.
            if (!roles.Exists(r => r.Id == id)) roles.Add(new Role(name, id));
        }

        public static Item AddCamera(string name, string mac)
        {
            var camera = new Item(new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.NewGuid(), Kind.Camera), name);
            camera.Properties["MacAddress"] = mac;
            Configuration.Instance.SaveItemConfiguration(Guid.Empty, camera);
            return camera;
        }

        public static Item AddSwitch(string name, string address, string role = "Everybody", string mode = "Telnet", string password = "friend")
        {
            var item = new Item(new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.NewGuid(), PRIRETIADefinition.PRIRETIAKind), name);
            item.Properties["IPAddress"] = address;
            item.Properties["Username"] = "manager";
            // Stored in encrypted form, the same ver0: form the Management Client tests show for
            // saved switches.
            item.Properties["Password"] = Utilities.EncryptPassword(password);
            item.Properties["ConnectionMode"] = mode;
            item.Properties["AllowedRole"] = role;
            Configuration.Instance.SaveItemConfiguration(PRIRETIADefinition.PRIRETIAPluginId, item);
            return item;
        }

        /// <summary>Runs a program of the project under Mono; returns its exit code and output.</summary>
        public static (int, string) Run(string exe, string arguments, params (string, string)[] environment)
        {
            // The program path is quoted so that a folder containing spaces stays one argument.
            // Only standard output is redirected.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            foreach (var (name, value) in environment) start.EnvironmentVariables[name] = value;
            using (var process = Process.Start(start))
            {
                // All output is read before WaitForExit so that the child cannot block on a full
                // pipe while the test waits for it.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        /// <summary>Waits for a condition while the Windows Forms message loop delivers callbacks.</summary>
        public static void PumpUntil(Func<bool> done, int timeoutMs = 20000)
        {
            var stop = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!done())
            {
                // Checked before each pump, so a condition that is already true returns at once. A
                // condition that is never met fails the test after about timeoutMs (20 s by
                // default).
                Assert.True(DateTime.Now < stop, "timed out");
                // Runs the callbacks queued on the UI thread, such as the results of a port query,
                // so that done can become true.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static string TempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "priretia-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The event log folder of this test run, with the source registered by EventLogRegistration.</summary>
        public static readonly Lazy<string> EventLogFolder = new Lazy<string>(() =>
        {
            string folder = TempFolder();
            // Set for this process as well as for the registration program, so the plug-in's log
            // writes in the tests go to the same folder.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            Run(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EventLogRegistration.exe"), "", ("MONO_EVENTLOG_TYPE", "local:" + folder));
            return folder;
        });

        public static string EventLogText()
        {
            var text = new System.Text.StringBuilder();
            // Every file in the folder and its subfolders is concatenated, so tests search the
            // whole log with Contains instead of reading single entries.
            foreach (string file in Directory.GetFiles(EventLogFolder.Value, "*", SearchOption.AllDirectories))
                text.Append(File.ReadAllText(file));
            return text.ToString();
        }

        public static string NewAddress() => "127.0.0." + Interlocked.Increment(ref nextAddress);
    }

    /// <summary>The PoE switch stand-in, started on its own loopback address.</summary>
    sealed class SwitchStandIn : IDisposable
    {
        readonly Process process;
        public readonly string Address = Host.NewAddress();

        public SwitchStandIn(string options = "")
        {
            string dll = Path.Combine(Host.Root, "stubs", "Switch", "bin", "Debug", "net10.0", "Switch.dll");
            process = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" --address " + Address + " " + options) { UseShellExecute = false });
            var stop = DateTime.Now.AddSeconds(30);
            while (true)
            {
                // Waits for start-up by trying a connection to port 443 on the process's address
                // every 200 ms until it accepts. The test fails after 30 seconds.
                try { using (new TcpClient(Address, 443)) return; }
                catch (SocketException) { Assert.True(DateTime.Now < stop, "switch stand-in did not start"); Thread.Sleep(200); }
            }
        }

        public void Dispose()
        {
            // WaitForExit after Kill makes sure the process has ended before Dispose returns.
            process.Kill();
            process.WaitForExit();
        }
    }
}
