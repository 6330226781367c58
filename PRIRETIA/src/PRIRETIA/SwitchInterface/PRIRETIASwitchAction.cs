using System;

namespace PRIRETIA.SwitchInterface
{
    /// <summary>
    /// Plain mutable holder with no validation, so any property may stay null or zero and readers
    /// must check.
    /// </summary>
    public class PRIRETIASwitchAction
	{
		// Identify source of action when triggered by an interaction (available via history in callbacks)
		public int RequestId { get; set; }

		// Enough info to reconstruct context of the triggering action
		public string SwitchAddress { get; set; }
		public string SwitchPort { get; set; }

		// Objects containing results of action
		public PRIRETIASwitchPortProperties SwitchPortProperties { get; set; }
		public PRIRETIASwitchProperties SwitchProperties { get; set; }

		/// <summary>
		/// Only stored here; this class never invokes it.
		/// </summary>
		public PRIRETIASwitchActionCallback Callback { get; set; }

		// Result of action
		public string Action { get; set; }
		public string Result { get; set; }
		public string Details { get; set; }
	}
}
