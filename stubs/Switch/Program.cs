// Stand-in for a PoE network switch (a device the project manages), so the plug-in's back end can run
// without one. On its own loopback address it serves, as the back end expects of a switch:
//  - HTTPS on 443 with basic authentication: the API schema (XML), a port's state (JSON, flags 1/0), and a
//    PUT that turns the Telnet or SSH service on or off;
//  - one CLI over Telnet (23, prompts ending in ":") and SSH (22): port list, MAC address table,
//    configure terminal / interface / [no] shutdown / [no] power-inline enable / end, paged with --More--.
// State lives in memory and changes only through these protocols.
// Usage: Switch --address 127.0.0.x [--username U] [--password P] [--ports N] [--mac PORT=MAC]...
//        [--telnet on|off] [--ssh on|off] [--incompatible] [--locked]
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Microsoft.DevTunnels.Ssh;
using Microsoft.DevTunnels.Ssh.Algorithms;
using Microsoft.DevTunnels.Ssh.Events;
using Microsoft.DevTunnels.Ssh.Tcp;

var state = new SwitchState();
string address = null;
for (int i = 0; i < args.Length; i++)
{
    string value = (i + 1 < args.Length) ? args[i + 1] : "";
    switch (args[i])
    {
        case "--address": address = value; i++; break;
        case "--username": state.Username = value; i++; break;
        case "--password": state.Password = value; i++; break;
        case "--ports": state.SetPorts(int.Parse(value)); i++; break;
        case "--mac": state.Macs.Add((value.Split('=')[0], value.Split('=')[1])); i++; break;
        case "--telnet": state.TelnetOn = value == "on"; i++; break;
        case "--ssh": state.SshOn = value == "on"; i++; break;
        case "--incompatible": state.Incompatible = true; break;
        case "--locked": state.Locked = true; break;
        default: Console.Error.WriteLine("Unknown option " + args[i]); return 2;
    }
}
if (address == null || !IPAddress.TryParse(address, out IPAddress ip))
{
    Console.Error.WriteLine("--address 127.0.0.x is required");
    return 2;
}

// Telnet: one CLI session per connection; with the service off the connection is closed at once.
var telnet = new TcpListener(ip, 23);
telnet.Start();
_ = Task.Run(async () =>
{
    while (true)
    {
        TcpClient client = await telnet.AcceptTcpClientAsync();
        _ = Task.Run(() =>
        {
            using (client)
            {
                if (state.TelnetOn) new Cli(state, client.GetStream()).Run(true);
            }
        });
    }
});

// SSH: password authentication while the service is on, then a shell running the same CLI.
var ssh = new SshServer(SshSessionConfiguration.Default, new TraceSource("ssh"));
ssh.Credentials = new SshServerCredentials(SshAlgorithms.PublicKey.ECDsaSha2Nistp384.GenerateKeyPair());
ssh.SessionAuthenticating += (sender, e) =>
{
    if (e.AuthenticationType == SshAuthenticationType.ClientPassword && state.SshOn && state.CheckLogin(e.Username, e.Password))
        e.AuthenticationTask = Task.FromResult(new ClaimsPrincipal(new ClaimsIdentity("password")));
};
ssh.SessionOpened += (sender, session) => session.ChannelOpening += (s, opening) =>
{
    SshChannel channel = opening.Channel;
    channel.Request += (s2, request) =>
    {
        request.IsAuthorized = request.RequestType == "pty-req" || request.RequestType == "shell";
        if (request.RequestType == "shell")
        {
            _ = Task.Run(async () =>
            {
                await Task.Delay(100);
                using (var stream = new SshStream(channel)) new Cli(state, stream).Run(false);
                await channel.CloseAsync(CancellationToken.None);
            });
        }
    };
};
_ = ssh.AcceptSessionsAsync(22, ip);

// HTTPS with a certificate made at start, as a switch's own self-signed one.
using RSA key = RSA.Create(2048);
var certificate = new CertificateRequest("CN=" + address, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
    .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
var builder = WebApplication.CreateBuilder(new string[0]);
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(k => k.Listen(ip, 443, listen => listen.UseHttps(certificate)));
var app = builder.Build();
app.Use(async (context, next) =>
{
    string header = context.Request.Headers.Authorization.ToString();
    string[] credentials = header.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2) : new[] { "", "" };
    if (credentials.Length < 2 || !state.CheckLogin(credentials[0], credentials[1]))
    {
        context.Response.StatusCode = 401;
        context.Response.Headers.WWWAuthenticate = "Basic realm=\"switch\"";
        return;
    }
    await next();
});
app.MapGet("/api/schema", () => Results.Text(state.Schema(), "application/xml"));
app.MapGet("/api/interface/{port}", (string port) =>
{
    lock (state)
    {
        Port p = state.Ports.Find(x => x.Name == port);
        return (p == null) ? Results.NotFound() : Results.Text(JsonSerializer.Serialize(new Dictionary<string, object>
        {
            ["enabled"] = p.Enabled ? 1 : 0,
            ["poe-enabled"] = p.PoE ? 1 : 0,
            ["port-security"] = 0,
            ["power-max"] = "Auto",
            ["power-allocated"] = p.PoE && p.Enabled ? "15400" : "0",
            ["power-draw"] = p.PoE && p.Enabled && state.Macs.Exists(m => m.Port == p.Name) ? "4200" : "0",
            ["spare-pair"] = 0,
        }), "application/json");
    }
});
app.MapPut("/api/service/{name}", async (string name, HttpRequest request) =>
{
    if (state.Locked || (name != "telnet" && name != "ssh"))
        return Results.StatusCode(405);
    using JsonDocument body = await JsonDocument.ParseAsync(request.Body);
    bool on = body.RootElement.GetProperty("enabled").GetInt32() == 1;
    lock (state)
    {
        if (name == "telnet") state.TelnetOn = on; else state.SshOn = on;
    }
    return Results.Ok();
});
Console.WriteLine("Switch stand-in on " + address + " (HTTPS 443, Telnet 23, SSH 22)");
app.Run();
return 0;

class Port
{
    public string Name;
    public bool Enabled = true, PoE = true;
}

class SwitchState
{
    public string Username = "manager", Password = "friend";
    public bool TelnetOn = true, SshOn = true, Incompatible, Locked;
    public List<Port> Ports = new List<Port>();
    public List<(string Port, string Mac)> Macs = new List<(string, string)>();

    public SwitchState() { SetPorts(8); }

    public void SetPorts(int count)
    {
        Ports = Enumerable.Range(1, count).Select(n => new Port { Name = "port1.0." + n }).ToList();
    }

    public bool CheckLogin(string username, string password) => username == Username && password == Password;

    /// <summary>The API schema: nodes with children name the paths the switch supports.</summary>
    public string Schema()
    {
        string nodes = "<NODE name=\"api\"><NODE name=\"interface\"><NODE name=\"*\" help=\"port\"><NODE name=\"enabled\" mode=\"rw\"/><NODE name=\"poe-enabled\" mode=\"rw\"/></NODE></NODE>"
            + (Incompatible ? "" : "<NODE name=\"service\"><NODE name=\"*\"><NODE name=\"enabled\" mode=\"rw\"/></NODE></NODE>") + "</NODE>";
        return "<?xml version=\"1.0\"?><MODULE xmlns=\"https://github.com/alliedtelesis/apteryx\">" + nodes + "</MODULE>";
    }
}

/// <summary>The switch's command line over one Telnet or SSH stream.</summary>
class Cli
{
    const int PageLines = 10;
    readonly SwitchState state;
    readonly Stream stream;
    bool lastWasCr;
    string mode = "";
    Port port;

    public Cli(SwitchState state, Stream stream) { this.state = state; this.stream = stream; }

    void Write(string text)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(text);
        stream.Write(bytes, 0, bytes.Length);
        stream.Flush();
    }

    /// <summary>A line ends at "\r", "\n" or "\r\n"; Telnet commands (IAC ...) are skipped. Null at the end.</summary>
    string ReadLine()
    {
        var line = new StringBuilder();
        while (true)
        {
            int c = stream.ReadByte();
            if (c < 0) return null;
            // Each byte 255 (Telnet IAC) is dropped here together with the two bytes after it. In
            // the Telnet protocol, only option commands such as DO or WILL are three bytes long;
            // subnegotiation runs on to IAC SE, and IAC IAC stands for a data byte 255.
            if (c == 255) { stream.ReadByte(); stream.ReadByte(); continue; }
            bool wasCr = lastWasCr;
            lastWasCr = c == '\r';
            if (c == '\n' && wasCr) continue;
            if (c == '\r' || c == '\n') return line.ToString();
            line.Append((char)c);
        }
    }

    public void Run(bool askLogin)
    {
        try
        {
            if (askLogin && !Login()) return;
            Write("\r\n");
            while (true)
            {
                Write("switch" + mode + "#");
                string line = ReadLine();
                if (line == null || !Execute(line.Trim())) return;
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
    }

    bool Login()
    {
        Write("\r\nPoE switch\r\n\r\n");
        for (int tries = 0; tries < 3; tries++)
        {
            Write("Username: ");
            string username = ReadLine();
            Write("\r\nPassword: ");
            string password = ReadLine();
            if (username == null || password == null) return false;
            if (state.CheckLogin(username, password)) return true;
            Write("\r\nLogin incorrect\r\n");
        }
        return false;
    }

    /// <summary>Long output stops every PageLines lines at --More-- until a key arrives.</summary>
    void Output(List<string> lines)
    {
        for (int i = 0; i < lines.Count; i++)
        {
            if (i > 0 && i % PageLines == 0)
            {
                Write("--More--");
                if (stream.ReadByte() == 'q') { Write("\r\n"); return; }
                Write("\r        \r");
            }
            Write(lines[i] + "\r\n");
        }
    }

    bool Execute(string command)
    {
        var output = new List<string>();
        lock (state)
        {
            switch (command)
            {
                case "":
                    break;
                case "show interface brief":
                    output.Add("Interface         Status          Protocol");
                    output.AddRange(state.Ports.Select(p => $"{p.Name,-18}{(p.Enabled ? "admin up" : "admin down"),-16}{(p.Enabled ? "running" : "down")}"));
                    break;
                case "show mac address-table":
                    output.Add("VLAN  Port            MAC Address        Type");
                    output.Add(new string('-', 46));
                    output.AddRange(state.Macs.Select(m => $"{1,-6}{m.Port,-16}{FormatMac(m.Mac),-19}dynamic"));
                    output.Add(new string('-', 46));
                    break;
                case "configure terminal" when mode == "":
                    mode = "(config)";
                    break;
                case "end":
                    mode = "";
                    break;
                case "exit":
                    if (mode == "") return false;
                    mode = (mode == "(config-if)") ? "(config)" : "";
                    break;
                case "shutdown" when port != null && mode == "(config-if)":
                case "no shutdown" when port != null && mode == "(config-if)":
                    port.Enabled = command.StartsWith("no ");
                    break;
                case "power-inline enable" when port != null && mode == "(config-if)":
                case "no power-inline enable" when port != null && mode == "(config-if)":
                    port.PoE = !command.StartsWith("no ");
                    break;
                default:
                    Port selected = command.StartsWith("interface ") && mode != "" ? state.Ports.Find(p => p.Name == command.Substring(10).Trim()) : null;
                    if (selected != null)
                    {
                        port = selected;
                        mode = "(config-if)";
                    }
                    else
                    {
                        output.Add("% Invalid input detected");
                    }
                    break;
            }
        }
        Output(output);
        return true;
    }

    /// <summary>Switch notation of a MAC address: 0011.2233.4455.</summary>
    static string FormatMac(string mac)
    {
        string hex = new string(mac.ToLower().Where(Uri.IsHexDigit).ToArray()).PadRight(12, '0');
        return hex.Substring(0, 4) + "." + hex.Substring(4, 4) + "." + hex.Substring(8, 4);
    }
}
