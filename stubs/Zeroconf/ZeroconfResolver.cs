// Stand-in for the Zeroconf package, which NuGet does not serve here: browsing for a DNS-SD
// service type, with the mDNS work handed on to Makaretu.Dns.Multicast.
using System.Net.Sockets;
using Makaretu.Dns;

namespace Zeroconf;

public interface IService
{
    int Port { get; }
}

public interface IZeroconfHost
{
    /// <summary>
    /// The service instance's name, such as "SoundSwitch".
    /// </summary>
    string DisplayName { get; }

    string IPAddress { get; }

    /// <summary>
    /// Keyed by the full instance name with its trailing dot, such as
    /// "SoundSwitch._os2l._tcp.local.".
    /// </summary>
    IReadOnlyDictionary<string, IService> Services { get; }
}

internal record Service(int Port) : IService;

internal record ZeroconfHost(string DisplayName, string IPAddress, IReadOnlyDictionary<string, IService> Services) : IZeroconfHost;

public static class ZeroconfResolver
{
    /// <summary>
    /// Returns the instances of the service type, such as "_os2l._tcp.local.", that answered
    /// within scanTime (two seconds where it is zero). A scan that finds none is repeated, up to
    /// retries times, after retryDelayMilliseconds.
    /// </summary>
    public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime,
        int retries, int retryDelayMilliseconds)
    {
        if (scanTime == TimeSpan.Zero)
            scanTime = TimeSpan.FromSeconds(2);
        for (var attempt = 0; ; attempt++)
        {
            var hosts = await ScanAsync(protocol, scanTime);
            if (hosts.Count > 0 || attempt >= retries)
                return hosts;
            await Task.Delay(retryDelayMilliseconds);
        }
    }

    private static async Task<IReadOnlyList<IZeroconfHost>> ScanAsync(string protocol, TimeSpan scanTime)
    {
        var serviceType = new DomainName(protocol.TrimEnd('.'));
        var records = new List<ResourceRecord>();
        using (var mdns = new MulticastService())
        {
            mdns.AnswerReceived += (_, e) =>
            {
                lock (records)
                    records.AddRange(e.Message.Answers.Concat(e.Message.AdditionalRecords));
            };
            mdns.NetworkInterfaceDiscovered += (_, _) => mdns.SendQuery(serviceType, type: DnsType.PTR);
            mdns.Start();
            await Task.Delay(scanTime);
            mdns.Stop();
        }

        lock (records)
        {
            var hosts = new List<IZeroconfHost>();
            foreach (var instance in records.OfType<PTRRecord>().Where(r => r.Name == serviceType).Select(r => r.DomainName).Distinct())
            {
                var srv = records.OfType<SRVRecord>().FirstOrDefault(r => r.Name == instance);
                if (srv == null)
                    continue;
                // An IPv4 address is taken before an IPv6 one.
                var address = records.OfType<AddressRecord>()
                    .Where(r => r.Name == srv.Target)
                    .OrderBy(r => r.Address.AddressFamily == AddressFamily.InterNetwork ? 0 : 1)
                    .FirstOrDefault();
                if (address == null)
                    continue;
                var displayName = instance.Labels[0];
                hosts.Add(new ZeroconfHost(displayName, address.Address.ToString(),
                    new Dictionary<string, IService> { [$"{displayName}.{serviceType}."] = new Service(srv.Port) }));
            }
            return hosts;
        }
    }
}
