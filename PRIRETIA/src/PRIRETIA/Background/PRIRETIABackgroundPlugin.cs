/*
 * Forwards log messages from the plug-in's other parts to the Windows event log. Init starts
 * message communication for the master site and subscribes LogMessageReceiver to the log channel,
 * and Close removes that subscription.
 */
using System;
using System.Diagnostics;
using VideoOS.Platform;
using VideoOS.Platform.Background;
using VideoOS.Platform.Messaging;

namespace PRIRETIA.Background
{
    /// <summary>
    /// Event Server plug-in: receives the messages Utilities.EventServerLog transmits and writes them to
    /// the event log under the source that EventLogRegistration registers.
    /// </summary>
    public class PRIRETIABackgroundPlugin : BackgroundPlugin
    {
        private const string LogSource = "Northwind Networks";

        private MessageCommunication _messageCommunication;
        private object _logFilter;

        public override Guid Id => PRIRETIADefinition.PRIRETIABackgroundPluginId;

        public override string Name => "PRIRETIA Event Log";

        public override void Init()
        {
            ServerId serverId = EnvironmentManager.Instance.MasterSite.ServerId;
            MessageCommunicationManager.Start(serverId);
            _messageCommunication = MessageCommunicationManager.Get(serverId);
            // The returned filter object is kept so that Close can unregister it.
            _logFilter = _messageCommunication.RegisterCommunicationFilter(LogMessageReceiver, new CommunicationIdFilter(Utilities._logMessageChannel));
        }

        public override void Close()
        {
            if (_logFilter != null)
            {
                _messageCommunication.UnRegisterCommunicationFilter(_logFilter);
                // Cleared so that a second Close does nothing.
                _logFilter = null;
            }
        }

        private object LogMessageReceiver(Message message, FQID destination, FQID sender)
        {
            // Other payloads on the channel are ignored; a log message is written with its own
            // entry type and event id.
            if (message.Data is Utilities.LogMessage lm)
            {
                using (EventLog e = new EventLog { Source = LogSource })
                {
                    e.WriteEntry(lm.logMessage, lm.evType, lm.id);
                }
            }
            // No reply is sent back.
            return null;
        }
    }
}
