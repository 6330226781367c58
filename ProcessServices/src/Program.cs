/*
 * Checks or changes the state of a named Windows service, or of processes by name, as chosen on
 * the command line, and reports the outcome as the exit code. Main reads the action from the first
 * argument, the target kind from the second and the name from the third, then calls one helper.
 * Each helper returns a bool and catches its own failures, so a missing service reads as false
 * rather than an exception.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;

namespace ProcessServices
{
    class Program
    {
        public static bool GetWindowsServiceRunning(String SERVICENAME)
        {
            // The service is looked up only when Status is read inside the try, so an unknown name
            // lands in the catch.
            ServiceController sc = new ServiceController(SERVICENAME);

            try
            {
                if (sc.Status == ServiceControllerStatus.Running)
                    return true;
                else
                    return false;
            }
            catch
            {
                // A failed lookup or access denial reads as not running.
                return false;
            }
        }
        public static bool GetWindowsServiceStopped(String SERVICENAME)
        {
            ServiceController sc = new ServiceController(SERVICENAME);

            try
            {
                if (sc.Status == ServiceControllerStatus.Stopped)
                    return true;
                else
                    return false;
            }
            catch
            {
                // On failure both queries return false for the same name.
                return false;
            }
        }
        public static bool StopWindowsService(String SERVICENAME)
        {
            ServiceController sc = new ServiceController(SERVICENAME);

            try
            {

                // Only a Running service is asked to stop; paused or pending states return false
                // without a call.
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    // Stop sends the request without waiting, so true means it was accepted, not
                    // that the service has stopped.
                    sc.Stop();
                    return true;
                }
                else
                    return false;
            }
            catch (Exception x)
            {
                Console.WriteLine(x.Message);
                return false;
            }
        }
        public static bool StartWindowsService(String SERVICENAME)
        {
            ServiceController sc = new ServiceController(SERVICENAME);

            try
            {

                // Any state but Running, including StartPending, leads to a Start call; if it
                // throws, the message is printed and false returned.
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    sc.Start();
                    return true;
                }
                else
                    return false;
            }
            catch (Exception x)
            {
                Console.WriteLine(x.Message);
                return false;
            }
        }
        public static bool GetProcessRunning(String process)
        {
            Process[] pname = Process.GetProcessesByName(process);
            if (pname.Length > 0)
            {
                return true;
            }

            else
            {
                return false;
            }
        }
        public static bool StopProcess(String process)
        {
            // Starts true, so a name with no running instances returns true.
            Boolean processStopped = true;
            // Get a list of all running instances of the process.
            var runningProcesses = Process.GetProcessesByName(process);

            // Iterate through the list.
            foreach (var runningProcess in runningProcesses)
            {
                // Kill the process.
                try
                {

                    runningProcess.Kill();
                }
                catch
                {
                    // One failed kill makes the result false, but the loop still kills the rest.
                    processStopped = false;
                }
            }
            return processStopped;
        }
        static int Main(string[] args)
        {

            bool success = false;
            // args[1] picks the kind and args[0] the action, e.g. "stop service Spooler" calls
            // StopWindowsService("Spooler"); an unmatched action leaves success false.
            switch (args[1])
            {
                case "process":
                    switch (args[0])
                    {
                        case "get":
                            success = GetProcessRunning(args[2]);
                            break;
                        case "stop":
                            success = StopProcess(args[2]);
                            break;
                    }
                    break;
                case "service":
                    switch (args[0])
                    {
                        case "getrunning":
                            success = GetWindowsServiceRunning(args[2]);
                            break;
                        case "getstopped":
                            success = GetWindowsServiceStopped(args[2]);
                            break;
                        case "stop":
                            success = StopWindowsService(args[2]);
                            break;
                        case "start":
                            success = StartWindowsService(args[2]);
                            break;
                    }
                    break;
                default:
                    success = false;
                    break;
            }
            // Exit code 1 means the helper returned true; 0 covers false and unmatched kinds or
            // actions.
            return success ? 1 : 0;
        }
    }
}
