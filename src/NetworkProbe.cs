using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using SybeRel.PtpInterface;
using TelriRo.Properties;

class NetworkProbe
{
	private static string defaultIP = "203.0.113.1";
	private static string secondIP = "192.168.83.1";
	private static string multicastIP = "239.8.26.83";

	// The DefaultAddress setting, where it is set, takes the place of defaultIP.
	private static string DefaultAddress
	{
		get {
			string address = Settings.Default.DefaultAddress;
			return String.IsNullOrEmpty (address) ? defaultIP : address;
		}
	}

	private static int maxErrors = 3;
	private static int timeout = 3000;

	/// <summary>
	/// Tries the command-line address, then a DNS-derived address, then up to maxErrors pings; any
	/// exception returns false.
	/// </summary>
	public static bool TryConnectToServer()
	{
		// The device address may be passed as the first command line argument
		try {
			string[] args = System.Environment.GetCommandLineArgs ();
			if (args != null && args.Length > 1) {
				if (PtpInterface.ConnectToServer (args [1])) {
					return true;
				}
			}
			string serverAddress = NetworkProbe.FindServerAddress ();
			// A DNS-derived address is final: its connect result is returned without trying the
			// ping fallback.
			if (!String.IsNullOrEmpty (serverAddress)) {
				return PtpInterface.ConnectToServer (serverAddress);
			}
			using (Ping ping = new Ping ()) {
				int errors = 0;
				while (errors < maxErrors) {
					// Each ping waits up to timeout ms, so three failures block about 9 s (3 × 3000).
					PingReply reply = ping.Send (NetworkProbe.DefaultAddress, timeout);

					// Check status
					switch (reply.Status) {
					case IPStatus.Success:
						return PtpInterface.ConnectToServer (reply.Address.ToString ());
					default:
						// Error
						break;
					}
					errors++;
				}
			}
			return false;
		}
		catch(Exception) {
			return false;
		}
	}

	public static string FindServerAddress()
	{
		// Fetch the real IP
		foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
		{
			Console.WriteLine("NIC: {0}", nic.Name);
			foreach (var dns in nic.GetIPProperties().DnsAddresses)
			{
				Console.WriteLine("  DNS: {0}", dns);
				if (dns.ToString().StartsWith("192.168.83."))
				{
					return secondIP;
				}
				if (dns.ToString().StartsWith("192.168.88."))
				{
					return "192.168.88.1";
				}
			}
		}

		return String.Empty;
	}

	public static bool HasLocalIPv4()
	{
		IPHostEntry host;
		host = Dns.GetHostEntry(Dns.GetHostName());
		foreach (IPAddress ip in host.AddressList)
		{
			// Every IPv4 address is looked at: the device's network need not be the first.
			if (ip.AddressFamily == AddressFamily.InterNetwork && ip.ToString().StartsWith("192.168.83."))
			{
				return true;
			}
		}
		return false;
	}
}
