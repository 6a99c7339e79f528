// Stand-in for SoundSwitch, the lighting program that receives OS2L: it listens for TCP on the
// port given, advertises itself by mDNS as instance "SoundSwitch" of "_os2l._tcp", and prints
// each JSON object that it receives on a line of its own.
// Run: dotnet run --project stubs/SoundSwitch -- PORT
using System.Net;
using System.Net.Sockets;
using Makaretu.Dns;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var port = int.Parse(args[0]);
var listener = new TcpListener(IPAddress.Any, port);
listener.Start();

using var mdns = new MulticastService();
using var discovery = new ServiceDiscovery(mdns);
discovery.Advertise(new ServiceProfile("SoundSwitch", "_os2l._tcp", (ushort)port));
mdns.Start();
Console.WriteLine($"SoundSwitch stand-in listening on port {port}");

while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => PrintObjects(client));
}

// Objects may be split by newlines or run straight into each other, so they are read one after
// another rather than line by line.
static void PrintObjects(TcpClient client)
{
    using (client)
    using (var reader = new JsonTextReader(new StreamReader(client.GetStream())) { SupportMultipleContent = true })
    {
        try
        {
            while (reader.Read())
                Console.WriteLine(JToken.ReadFrom(reader).ToString(Formatting.None));
        }
        catch (Exception e) when (e is JsonException or IOException)
        {
            Console.Error.WriteLine(e.Message);
        }
    }
}
