using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Net;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Login;
using VideoOS.Platform.Messaging;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace PRIRETIA
{
	class Utilities		// Utility functions used throughout the plugin
	{
		#region FindItem and related - used to look up switches by name or by IP address

		public enum FindItemBy {NAME, IPADDRESS};

		static public Item FindItem(List<Item> _list, FindItemBy by, string key)
		{
			if (_list != null)
			{
				foreach (Item item in _list)
				{
					if (item.FQID.FolderType != FolderType.No)	// Folder: descend
					{
						Item found = FindItem(item.GetChildren(), by, key);
						if (found != null) { return found; }
						continue;
					}

					if (by == FindItemBy.NAME)
					{
						if (item.Name == key) { return item; }
					}

					if (by == FindItemBy.IPADDRESS)
					{
						if (item.Properties.TryGetValue("IPAddress", out string rv) && rv == key) { return item; }
					}
				}
			}

			return null;
		}

		// Recursively search for all leaf nodes in the given list

		static public void FindLeafNodes(List<Item> _list, ref List<Item> _nodes)
		{
			if (_list != null)
			{
				foreach (Item item in _list)
				{
					if (item.FQID.FolderType != FolderType.No)	// Folder: descend
					{
						FindLeafNodes(item.GetChildren(), ref _nodes);
					}
					else
					{
						_nodes.Add(item);
					}
				}
			}
		}

		// Find all switches in the current configuration
		static public void FindSwitches(ref List<Item> _switches)
		{
			_switches.Clear();

			Configuration.Instance.RefreshConfiguration(PRIRETIADefinition.PRIRETIAKind);
			FindLeafNodes(Configuration.Instance.GetItemsByKind(PRIRETIADefinition.PRIRETIAKind), ref _switches);

			// Sort the switch list alphabetically so the lists are displayed in a consistent manner
			_switches.Sort(new SwitchNameComparer());
		}

		// Finally, a class to compare names that can be used with List.Sort()
		class SwitchNameComparer : IComparer<Item>
		{
			public int Compare(Item a, Item b)
			{
				return a.Name.CompareTo(b.Name);
			}
		}
		#endregion

		#region Get Switch IP address/username/password from configuration

		// Get switch access details
		static public (string, string, string) GetSwitchCredentials(string switchAddress)
		{
			string username = "";
			string password = "";
			string connectionMode = "Telnet";

			Item switchItem = FindItem(Configuration.Instance.GetItemsByKind(PRIRETIADefinition.PRIRETIAKind), FindItemBy.IPADDRESS, switchAddress);
			if (switchItem != null)				// Switch item found in XProtect configuration
			{
				if (!switchItem.Properties.TryGetValue("Username", out username))
				{
					username = "";
				}
				if (!switchItem.Properties.TryGetValue("Password", out password))
				{
					password = "";
				}

				if (password != "")
				{
					password = DecryptPassword(password);
				}

				if (!switchItem.Properties.TryGetValue("ConnectionMode", out connectionMode))
				{
					connectionMode = "Telnet";
				}
			}

			return (username, password, connectionMode);
		}
		#endregion

		#region Utility functions
		// Check validity of IP addr (loosely)
		static public bool IsValidIP(string s)
		{
			Regex pattern = new Regex("^[0-9]+\\.[0-9]+\\.[0-9]+\\.[0-9]+$");
			if (pattern.Match(s).Success)
			{
				return IPAddress.TryParse(s, out IPAddress dummy);			// Parsed address itself is not needed
			}
			return false;
		}

		// Canonicalize Mac addresses; ignore format [hyphen / colon] and case
		static public string CanonicalMac(string m)
		{
			Regex delim = new Regex("[^0-9a-f]");
			// canonicalize (lower case, remove anything not hex)
			return delim.Replace(m.ToLower(), "");
		}

		// Test whether two Mac adrresses look the same while ignoring format delimiters and case
		static public bool MacAddressMatch(string m1, string m2)
		{
			return (CanonicalMac(m1) == CanonicalMac(m2));
		}

		// Create a formatted canonical Mac address 
		static public string FormatMacAddress(string mac)
		{
			// Canonicalize
			string m = Regex.Replace(mac.ToUpper(), "[^0-9A-F]", "");
			m = m.Substring(0, Math.Min(12, m.Length));											// Just in case; use up to 12 hex digits
			m = Regex.Replace(m, "..", "$0:");													// Separate each pair of hex digits with a colon
			return Regex.Replace(m, ":$", "");													// Remove trailing colon
		}

		// Custom sorting algorithm: sort the port list by size, but remember port numbering may have an aggregation bit at
		// the end like A1.2 (aggregation bit 2), so use proper regex extract pieces of each port id and sort those
		static public void SortPortList(ref List<string> portList)
		{
			portList.Sort((a, b) =>
			{
				Match ma = Regex.Match(a, "^([a-zA-Z]*)([0-9]+)(\\.([0-9]+))*$");
				Match mb = Regex.Match(b, "^([a-zA-Z]*)([0-9]+)(\\.([0-9]+))*$");
				int rd = 0;
				if (ma.Success && mb.Success)
				{
					rd = String.Compare(ma.Groups[1].Value, mb.Groups[1].Value);			// Letter
					if (rd != 0) { return rd; }
					rd = Int32.Parse(ma.Groups[2].Value).CompareTo(Int32.Parse(mb.Groups[2].Value));	// First number after letter
					if (rd != 0) { return rd; }
					int i;
					for (i = 0; i < ma.Groups[4].Captures.Count; i++)							// Compare ".n" type parts
					{
						if (i >= mb.Groups[4].Captures.Count)									// Second part is shorter
						{
							return (1);															// First part wins
						}
						int na = Int32.Parse(ma.Groups[4].Captures[i].Value);
						int nb = Int32.Parse(mb.Groups[4].Captures[i].Value);
						rd = na - nb;
						if (rd != 0)
						{
							break;
						}
					}
					if (rd == 0 && i < mb.Groups[4].Captures.Count)								// Second part has more numberings
					{
						return -1;
					}
					return (rd);
				}
				else
				{
					return (String.Compare(a, b));								// Resort to string comparison if bad port id
				}
			});
		}

		// Encrypt password for plugin storage in Management Client

		internal static byte[] encryptionKey_v0 = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };
		internal static byte[] encryptionIV_v0 = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 } ;

		static public string EncryptPassword(string text)
		{
			ICryptoTransform cryptoTransform = (DES.Create()).CreateEncryptor(encryptionKey_v0, encryptionIV_v0);

			byte[] plaintext = Encoding.Unicode.GetBytes(text);

			byte[] cryptotext = cryptoTransform.TransformFinalBlock(plaintext, 0, plaintext.Length);

			return "ver0:" + Convert.ToBase64String(cryptotext);
		}

		// Decrypt password from plugin storage in Management Client
		static public string DecryptPassword(string text)
		{
			Match MethodHeader = Regex.Match(text, "^ver([0-9]+):(.*)");
			if (MethodHeader.Success)
			{
				int version = Int32.Parse(MethodHeader.Groups[1].Value);

				text = MethodHeader.Groups[2].Value;		// Rest of string
			}

			try
			{
				ICryptoTransform cryptoTransform = (DES.Create()).CreateDecryptor(encryptionKey_v0, encryptionIV_v0);

				byte[] cryptotext = Convert.FromBase64String(text);

				byte[] plaintext = cryptoTransform.TransformFinalBlock(cryptotext, 0, cryptotext.Length);

				return Encoding.Unicode.GetString(plaintext);
			}
			catch
			{
				return "";
			}
		}
		#endregion

		#region JSON Utilities
		// ======== JSON Utilities ==========
		static public string GetJsonProperty(JsonElement data, string name, string defaultValue = "")
		{
			if (data.TryGetProperty(name, out JsonElement value))
			{
				return value.ToString();
			}
			return defaultValue;
		}
		static public string GetJsonPropertyBoolean(JsonElement data, string name, string defaultValue = "false")
		{
			if (data.TryGetProperty(name, out JsonElement value))
			{
				if (value.ToString() == "1")
				{
					return "true";
				}
				return "false";
			}
			return defaultValue;
		}
		#endregion

		#region Role-related helper stuff

		static public Dictionary<string, Role> GetRoles()
		{
			Dictionary<string, Role> roles = new Dictionary<string, Role>();
			RoleFolder roleFolder = new RoleFolder();

			foreach (Role role in roleFolder.Roles)
			{
				roles.Add(role.DisplayName, role);
			}

			return roles;
		}

		static public string RoleNameToId(string name, Dictionary<string, Role> roles=null)
		{
			if ((name == null) || (name == "") || (name == "Everybody"))
			{
				return "Everybody";
			}
			if (name == "Nobody")
			{
				return "Nobody";
			}
			if (roles == null)
			{
				roles = GetRoles();
			}
			foreach (var roleEntry in roles)
			{
				if (roleEntry.Key == name) { return roleEntry.Value.Id; }
			}

			/* Name not found - can happen when role deleted */
			return "Nobody";		// No-one; meaning anyone access will be denied
		}

		static public string RoleIdToName(string id, Dictionary<string, Role> roles=null)
		{
			if ((id == null) || (id == "") || (id == "Everybody"))
			{
				return "Everybody";
			}
			if (id == "Nobody")
			{
				return "Nobody";
			}
			if (roles == null)
			{
				roles = GetRoles();
			}
			foreach (var roleEntry in roles)
			{
				if (roleEntry.Value.Id == id) { return roleEntry.Key; }
			}

			/* Id not found - can happen when role deleted */
			return "Nobody";		// No-one; meaning anyone access will be denied
		}
		#endregion

		//
		// Check user access permissions for a particular switch
		//
		static public (bool, string) CheckSwitchAccess(string switchAddress)
		{
			Item switchItem = FindItem(Configuration.Instance.GetItemsByKind(PRIRETIADefinition.PRIRETIAKind), FindItemBy.IPADDRESS, switchAddress);
			if ((switchItem != null) &&

				switchItem.Properties.TryGetValue("AllowedRole", out string allowedRole) &&
				(allowedRole != null) &&
				(allowedRole != "") &&
				(allowedRole != "Everybody"))
			{
				// Access restricted - work out if user has appropriate membership
				try
				{
					LoginSettings loginSettings = LoginSettingsCache.GetLoginSettings(EnvironmentManager.Instance.MasterSite);
					foreach (string roleMembership in loginSettings.GroupMemberShip)
					{
						if (allowedRole.ToUpper() == roleMembership.ToUpper())
						{
							return (true, "User " + loginSettings.UserName + " access to switch " + switchAddress + " OK, user is a member of " + allowedRole);
						}
					}

					return (false, "User " + loginSettings.UserName + " access to switch " + switchAddress + " denied, user is not a member of " + allowedRole);
				}
				catch (Exception)
				{
					return (false, "Exception occurred; disallowing all access to switch " + switchAddress);
				}
			}
			else
			{
				// No access restriction
				return (true, "Everbody has access to switch " + switchAddress);
			}
		}

		#region Event Server Handling

		private static MessageCommunication _messageCommunication = null;
		public static string _logMessageChannel = "log.event.PRIRETIA";

		[Serializable]
		public class LogMessage
		{
			public string logMessage;
			public EventLogEntryType evType;
			public int id;
		}

		static public void EventServerLog(string logMessage, EventLogEntryType evType=EventLogEntryType.Information, int id=0)
		{
			if (_messageCommunication == null)
			{
				MessageCommunicationManager.Start(EnvironmentManager.Instance.MasterSite.ServerId);
				_messageCommunication = MessageCommunicationManager.Get(EnvironmentManager.Instance.MasterSite.ServerId);
			}

			try
			{
				LogMessage lm = new LogMessage { logMessage = logMessage, evType = evType, id = id };
				_messageCommunication.TransmitMessage(	new VideoOS.Platform.Messaging.Message(_logMessageChannel, lm),
			    	                                    null,
									                    EnvironmentManager.Instance.MasterSite,
			                                            EnvironmentManager.Instance.CurrentSite);
			} 
			catch (Exception)
			{
				EventLog ev = new EventLog();
				ev.Source = "Allied Rentalix";
				ev.WriteEntry("LOCAL: " + logMessage, evType, id);
			}
		}

		#endregion
	}
}
