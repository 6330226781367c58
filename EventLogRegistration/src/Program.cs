/*
 * Registers an event source tied to a named Windows event log and prints whether it was newly
 * created or already present.
 */
using System;
using System.Diagnostics;

namespace EventLogRegistration
{
    class Program
    {
        private const string LogSource = "Northwind Networks";
        private const string LogName = "Northwind Networks Switch Operations";

        static void Main(string[] args)
        {
            // CreateEventSource throws if the source is already registered, so this check lets
            // repeated runs finish without error.
            if (!EventLog.SourceExists(LogSource))
            {
                EventLog.CreateEventSource(LogSource, LogName);
                Console.WriteLine("Successfully registered the event log.");
            }
            else
            {
                Console.WriteLine("The event log was already registered.");
            }
        }
    }
}
