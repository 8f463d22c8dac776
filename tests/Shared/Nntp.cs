using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

// Test helper: reads the news server directly, to check what the programs posted.
static class Nntp
{
	public const string Server = "localhost";

	/// <summary>Returns the raw head and body of the last article in the group, each line ending in CRLF, dot-stuffing removed.</summary>
	public static string Last(string group, out string head, out string body)
	{
		return Read(group, null, out head, out body);
	}

	/// <summary>As Last, for the article of the given number, or the last one when it is null.</summary>
	public static string Read(string group, string number, out string head, out string body)
	{
		using (TcpClient client = new TcpClient(Server, 119))
		{
			StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
			StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
			reader.ReadLine();
			writer.WriteLine("GROUP " + group);
			string reply = reader.ReadLine();
			string last = number ?? reply.Split(' ')[3];
			writer.WriteLine("HEAD " + last);
			head = Block(reader);
			writer.WriteLine("BODY " + last);
			body = Block(reader);
			writer.WriteLine("QUIT");
			return last;
		}
	}

	static string Block(StreamReader reader)
	{
		if (!reader.ReadLine().StartsWith("2")) return "";
		StringBuilder text = new StringBuilder();
		for (string line = reader.ReadLine(); line != "."; line = reader.ReadLine())
			text.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
		return text.ToString();
	}

	/// <summary>
	/// Runs the action with the NewsServer setting naming a host that does not resolve. Mono builds
	/// AppSettings anew from its loaded configuration at each call, so the setting is changed there.
	/// </summary>
	public static void Unreachable(Action action)
	{
		BindingFlags flags = BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic;
		object system = typeof(ConfigurationManager).GetField("configSystem", flags).GetValue(null);
		Configuration loaded = (Configuration)system.GetType().GetProperty("Configuration", flags).GetValue(system);
		KeyValueConfigurationElement server = ((AppSettingsSection)loaded.GetSection("appSettings")).Settings["NewsServer"];
		server.Value = "nohost.invalid";
		try { action(); }
		finally { server.Value = Server; }
	}

	/// <summary>
	/// Takes one connection on a loopback port, greets, answers the first command with the reply
	/// given and closes: a reply cut off before its "." line, which the news server never sends.
	/// </summary>
	public static int CutOff(string reply)
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		new Thread(() =>
		{
			using (TcpClient client = listener.AcceptTcpClient())
			{
				StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true };
				writer.Write("200 ready\r\n");
				new StreamReader(client.GetStream(), Encoding.ASCII).ReadLine();
				writer.Write(reply);
			}
			listener.Stop();
		}) { IsBackground = true }.Start();
		return ((IPEndPoint)listener.LocalEndpoint).Port;
	}

	/// <summary>Runs a private click handler of a form and returns the named text box's text.</summary>
	public static string Click(object form, string handler, string textBox)
	{
		BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
		form.GetType().GetMethod(handler, flags).Invoke(form, new object[] { null, EventArgs.Empty });
		return ((System.Windows.Forms.TextBox)form.GetType().GetField(textBox, flags).GetValue(form)).Text;
	}
}
