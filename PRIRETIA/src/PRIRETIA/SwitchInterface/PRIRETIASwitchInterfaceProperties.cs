using System.Collections.Generic;
using System.Windows;
using System.Diagnostics;
using System.Linq;

namespace PRIRETIA.SwitchInterface
{
    //
    // Summary switch port properties (min info to update icons on screen etc efficiently)
    //
    public class PRIRETIASwitchPortProperties
	{
		public string SwitchAddress { get; set; }
		public string SwitchPort { get; set; }

		public Dictionary<string, string> PortProperties { get; set; }

		public List<string> ChangedProperties { get; set; }

		public PRIRETIASwitchPortProperties(string switchAddress, string switchPort)
		{
			SwitchAddress = switchAddress;
			SwitchPort = switchPort;
			PortProperties = new Dictionary<string, string>();
			ChangedProperties = new List<string>();
			ResetDefaults();
		}

		// Reset defaults - used when performing complete rebuild of port settings
		public void ResetDefaults()
		{
			PortProperties.Clear();
			PortProperties.Add("SwitchCompatible", "false");
			PortProperties.Add("PortEnabled", "false");
			PortProperties.Add("PoEEnabled", "false");
			PortProperties.Add("PortSecurity", "false");

			PortProperties.Add("PowerMaximum", "Auto");
			PortProperties.Add("PowerAllocation", "0");
			PortProperties.Add("PowerCurrentDraw", "0");

			PortProperties.Add("SparePoEEnabled", "false");

			ChangedProperties.Clear();
		}

		public PRIRETIASwitchPortProperties DeepCopy()
		{
			PRIRETIASwitchPortProperties ret = new PRIRETIASwitchPortProperties(SwitchAddress, SwitchPort);
			ret.UpdateFrom(this);
			return ret;
		}

		// Copy attributes from other
		public void UpdateFrom(PRIRETIASwitchPortProperties _other)
		{
			foreach (KeyValuePair<string, string> entry in _other.PortProperties)
			{
				if (PortProperties.ContainsKey(entry.Key))
				{
					PortProperties[entry.Key] = entry.Value;
				}
			}
			ChangedProperties.Clear();
			foreach (string p in _other.ChangedProperties)
			{
				ChangedProperties.Add(p);
			}
		}
	}
	
    //
    // Summary of Switch Properties (does not include a complete list of devices seen on different ports, that's kept separately)
    //
    public class PRIRETIASwitchProperties
	{
		public string SwitchAddress { get; set; }

		public Dictionary<string, string> SwitchProperties { get; set; }

		public List<string> ChangedProperties { get; set; }			// List of device properties changed with respect to prior iteration of retrieved properties

		public Dictionary<string, List<string>> MacAddressTable { get; set; }				// List of mac addresses seen across all ports

		public Dictionary<string, PRIRETIASwitchPortProperties> PortPropertiesTable { get; set; }	// Port properties, keyed by port identifier string

		public PRIRETIASwitchProperties(string switchAddress)
		{
			SwitchAddress = switchAddress;
			SwitchProperties = new Dictionary<string, string>();
			ChangedProperties = new List<string>();
			MacAddressTable = new Dictionary<string, List<string>>();
			PortPropertiesTable = new Dictionary<string, PRIRETIASwitchPortProperties>();
			ResetDefaults();
		}

		// Reset defaults - used when performing complete rebuild of port settings
		public void ResetDefaults()
		{
			SwitchProperties.Clear();
			SwitchProperties.Add("ConnectionMode", "");
			SwitchProperties.Add("SwitchType", "");
			SwitchProperties.Add("SwitchRevision", "");
			SwitchProperties.Add("SwitchCompatible", "false");
			SwitchProperties.Add("PoEPowerNominal", "0");
			SwitchProperties.Add("PoEPowerAllocation", "0");
			SwitchProperties.Add("PoEPowerCurrentDraw", "0");
			SwitchProperties.Add("PortRecovery", "false");

			MacAddressTable.Clear();
			PortPropertiesTable.Clear();

			ChangedProperties.Clear();
		}

		public PRIRETIASwitchProperties DeepCopy()
		{
			PRIRETIASwitchProperties ret = new PRIRETIASwitchProperties(SwitchAddress);
			ret.SwitchProperties.Clear();

			foreach (KeyValuePair<string, string> entry in SwitchProperties)
			{
				ret.SwitchProperties.Add(entry.Key, entry.Value);
			}

			foreach (string p in ChangedProperties)
			{
				ret.ChangedProperties.Add(p);
			}

			ret.CopyMacAddressTable(this);
			ret.CopyPortPropertiesTable(this);

			return ret;
		}
		// Copy attributes from other
		public void UpdateFrom(PRIRETIASwitchProperties _other)
		{
			foreach (KeyValuePair<string, string> entry in _other.SwitchProperties)
			{
				if (SwitchProperties.ContainsKey(entry.Key))
				{
					SwitchProperties[entry.Key] = entry.Value;
				}
			}
			ChangedProperties.Clear();
			foreach (string p in _other.ChangedProperties)
			{
				ChangedProperties.Add(p);
			}
		}

		#region Shared helper functions
		// Copy mac address table 
		public void CopyMacAddressTable(PRIRETIASwitchProperties _other)
		{
			MacAddressTable.Clear();
			foreach (KeyValuePair<string, List<string>> p in _other.MacAddressTable)
			{
				MacAddressTable.Add(p.Key, new List<string>());
				foreach (string mac in p.Value)
				{
					MacAddressTable[p.Key].Add(mac);
				}
			}
		}

		// Copy port properties table
		public void CopyPortPropertiesTable(PRIRETIASwitchProperties _other)
		{
			PortPropertiesTable.Clear();
			foreach (KeyValuePair<string, PRIRETIASwitchPortProperties> p in _other.PortPropertiesTable)
			{
				PRIRETIASwitchPortProperties newPort = p.Value?.DeepCopy();
				PortPropertiesTable.Add(p.Key, newPort);
			}
		}

		// Add a port to the port properties table if not present; if props present use a copy of them
		public void AddPortToPortPropertiesTable(string port, PRIRETIASwitchPortProperties prop = null)
		{
			if (!PortPropertiesTable.ContainsKey(port))
			{
				PortPropertiesTable.Add(port, null);
			}

			if (prop != null)
			{
				PortPropertiesTable[port] = prop.DeepCopy();
			}
		}

		// Add a port to the MacAddressTable table if not present
		public void AddPortToMacAddressTable(string port)
		{
			if (!MacAddressTable.ContainsKey(port))
			{
				MacAddressTable.Add(port, new List<string>());
			}
		}

		// Add a Mac address to a port in the MacAddressTable (port is added if not present)
		public void AddMac(string port, string mac)
		{
			AddPortToMacAddressTable(port);
			MacAddressTable[port].Add(Utilities.CanonicalMac(mac));
		}

		// Does a port have the mac address
		public bool PortHasMac(string port, string candidate)
		{
			if (MacAddressTable.ContainsKey(port))
			{
				foreach (string mac in MacAddressTable[port])
				{
					if (Utilities.MacAddressMatch(candidate, mac))
					{
						return true;
					}
				}
			}
			return false;
		}
		#endregion
	}
}
