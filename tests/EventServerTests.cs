/*
 * Checks that a message logged through Utilities.EventServerLog, with the background plug-in
 * initialised in the Service environment, is written to the Mono local event log along with its
 * instance id, entry type and source.
 */
using VideoOS.Platform;
using Xunit;

namespace PRIRETIA.Tests
{
    public class EventServerTests
    {
        [Fact]
        public void EventServerLogMessagesLandInTheEventLog()
        {
            // Reading Value first makes the event source get registered in a fresh log folder
            // before the plug-in logs anything.
            Assert.NotNull(Host.EventLogFolder.Value);
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.Service;
            var definition = new PRIRETIADefinition();
            definition.Init();
            var plugin = definition.BackgroundPlugins[0];
            plugin.Init();
            try
            {
                Utilities.EventServerLog("port port1.0.4 changed by the test", System.Diagnostics.EventLogEntryType.Warning, 7);
            }
            finally
            {
                plugin.Close();
                definition.Close();
            }
            // EntryType 2 is the numeric value of EventLogEntryType.Warning, which is the type
            // passed above.
            Assert.Contains("InstanceID: 7\nEntryType: 2\nSource: Northwind Networks\n", Host.EventLogText());
            Assert.Contains("port port1.0.4 changed by the test", Host.EventLogText());
        }
    }
}
