/*
 * Hosted background service that checks a license and waits for a process named "rekordbox". It
 * then reads that process's state through RbBeatKeeper about sixty times a second and forwards
 * each changed value as an OS2L packet. Packets go to named-pipe clients and, unless a send passes
 * false, to an OS2L client found by mDNS discovery or taken from settings. Pipe clients send
 * command strings that reload settings, restart or stop the OS2L search, or request a state
 * snapshot. _client, _server and _soundSwitchStatus are shared by the polling loop, the pipe
 * handlers and the OS2L connect and disconnect handlers.
 */
using System.Runtime.CompilerServices;
using H.Pipes;
using H.Pipes.AccessControl;
using H.Pipes.Args;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RbShared.Comms;
using Rb.Shared.Models;
using Serilog;
using Zeroconf;

namespace RbService;

public class WindowsService : BackgroundService
{
    /// <summary>
    /// Used to end the whole host when the watched process exits or ExecuteAsync finishes.
    /// </summary>
    private readonly IHostApplicationLifetime _lifetime;
    private readonly ILogger<WindowsService> _logger;
    /// <summary>
    /// This is the current OS2L client. It stays null until the first attempt has both address and
    /// port, and each later attempt replaces it. Every OS2L send goes through ?., so packets are
    /// dropped while it is null.
    /// </summary>
    private OS2LClient? _client;
    /// <summary>
    /// Null until ExecuteAsync has found the process, and SendPacket writes nothing to pipes before
    /// then. As a result, the first "connecting" status sent by ConnectSoundSwitch at startup
    /// reaches no pipe client.
    /// </summary>
    private PipeServer<string>? _server;
    /// <summary>
    /// Status last reported for the OS2L link. It is set to Connecting when a search starts and to
    /// Connected or Disconnected by the event handlers. The send_initial and disconnect_soundswitch
    /// commands read it.
    /// </summary>
    private ConnectionStatus _soundSwitchStatus = ConnectionStatus.Disconnected;

    public WindowsService(ILogger<WindowsService> logger, IHostApplicationLifetime lifetime)
    {
        _logger = logger;
        _lifetime = lifetime;
    }

    /// <summary>
    /// Browses mDNS for the OS2L service type and returns a host only when exactly one answers. No
    /// answer and several answers both give null, so discovery with two OS2L hosts on the network
    /// never picks either.
    /// </summary>
    public async Task<IZeroconfHost?> ProbeForSoundSwitch()
    {
        // The scan time is left at its default, followed by 2 retries and 2000 ms between them.
        var results =
            await ZeroconfResolver.ResolveAsync("_os2l._tcp.local.",
                default(TimeSpan), 2, 2000);
        if (results is [ var onlyResult ])
        {
            return onlyResult;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Runs as async void, so callers do not wait for it. It retries until a client reports a
    /// connection or the token is cancelled, backing off between attempts by a factor of 1.5 up to
    /// two minutes. The callback is how the caller attaches its event handlers to each new _client
    /// before it connects.
    /// </summary>
    public async void ConnectSoundSwitch(SettingsModel? settings, Action callback, CancellationToken token)
    {
        // This status goes to pipe clients only and is sent before the status field changes.
        SendPacket(new OS2LPacket<string>
        {
            Event = "subscribed",
            Trigger = "soundswitch_status_new",
            Value = "connecting"
        }, false);
        _soundSwitchStatus = ConnectionStatus.Connecting;
        try
        {
            var connected = false;
            // Milliseconds to wait before the next attempt: 10000, 15000, 22500, 33750, 50625,
            // 75937, 113905, then 120000. The last is the cap, because 1.5 × 113905 = 170857
            // exceeds it.
            var backoff = 10000;
            while (!connected && !token.IsCancellationRequested)
            {
                string? ssIPAddress = null;
                int? ssPort = null;
                // A true SoundSwitchConnectionMode selects the address and port stored in
                // settings. False, or no settings at all, selects mDNS discovery.
                if (!(settings?.SoundSwitchConnectionMode ?? false))
                {
                    var ssHost = await ProbeForSoundSwitch();
                    try
                    {
                        // The service is looked up by the host's display name plus the service
                        // type. A null host gives a null service, and a host without that key
                        // throws KeyNotFoundException; both lead to the retry message.
                        IService? ssService = ssHost?.Services[ssHost.DisplayName + "._os2l._tcp.local."];
                        if (ssService != null)
                        {
                            ssIPAddress = ssHost?.IPAddress;
                            ssPort = ssService.Port;
                        }
                        else
                        {
                            Log.Logger.Information("No SoundSwitch service found. Retrying in {0} seconds", backoff / 1000.0);
                        }
                    }
                    catch (KeyNotFoundException)
                    {
                        Log.Logger.Information("No SoundSwitch service found. Retrying in {0} seconds", backoff / 1000.0);
                    }
                }
                else
                {
                    // Settings cannot be null in this branch, since null settings select
                    // discovery.
                    ssIPAddress = settings?.SoundSwitchIPAddress;
                    ssPort = settings?.SoundSwitchIPPort;
                }

                // Both address and port are needed, and a search cancelled during discovery makes
                // no client; otherwise this attempt is skipped and the loop waits for the next one.
                if (ssIPAddress != null && ssPort != null && !token.IsCancellationRequested)
                {
                    Log.Logger.Information("OS2L connecting to {0}:{1}", ssIPAddress, ssPort);
                    // The client being replaced is closed, so its socket is not left open.
                    _client?.Disconnect();
                    _client = new OS2LClient(ssIPAddress, ssPort.Value);
                    // The callback wires up the connect and disconnect handlers on the new client
                    // before connecting, as the connection can complete before ConnectAsync
                    // returns.
                    callback();
                    // Only the returned flag decides whether the search ends. On false, the loop
                    // logs an error and backs off as after a failed discovery.
                    connected = _client.ConnectAsync();
                    if (connected)
                    {
                        return;
                    }
                    else
                    {
                        Log.Logger.Error("Could not connect to SoundSwitch service");
                    }
                }

                // Cancelling the token during this wait throws TaskCanceledException, which is
                // caught below. That ends the search without changing _soundSwitchStatus, so it
                // stays Connecting.
                await Task.Delay(backoff, token);
                backoff = (int)Math.Min(120000, backoff * 1.5);
            }
        }
        catch (TaskCanceledException)
        {
            Log.Logger.Information("SoundSwitch search cancelled");
        }
    }

    /// <summary>
    /// Handles the client's disconnect event and is also called directly by the disconnect command.
    /// It sends the same state twice to pipe clients only: as the number 0 on soundswitch_status
    /// and as text on soundswitch_status_new.
    /// </summary>
    private void OS2L_OnDisconnect()
    {
        Log.Logger.Information("SoundSwitch disconnected");
        _soundSwitchStatus = ConnectionStatus.Disconnected;
        SendPacket(new OS2LPacket<int>
        {
            Event = "subscribed",
            Trigger = "soundswitch_status",
            Value = 0
        }, false);
        SendPacket(new OS2LPacket<string>
        {
            Event = "subscribed",
            Trigger = "soundswitch_status_new",
            Value = "disconnected"
        }, false);
    }

    /// <summary>
    /// Counterpart of OS2L_OnDisconnect for the connect event. It sends the number 1 and the text
    /// "connected", both to pipe clients only.
    /// </summary>
    private void OS2L_OnConnect()
    {
        Log.Logger.Information("SoundSwitch connected");
        _soundSwitchStatus = ConnectionStatus.Connected;
        SendPacket(new OS2LPacket<int>
        {
            Event = "subscribed",
            Trigger = "soundswitch_status",
            Value = 1
        }, false);
        SendPacket(new OS2LPacket<string>
        {
            Event = "subscribed",
            Trigger = "soundswitch_status_new",
            Value = "connected"
        }, false);
    }

    /// <summary>
    /// Looks for the process at most five times and returns the first match if several exist.
    /// Between failures it waits 10, 15, 22.5 and 33.75 seconds. The fifth failure throws
    /// OperationCanceledException, which ExecuteAsync catches like a stop request, ending the
    /// service.
    /// </summary>
    public async Task<System.Diagnostics.Process> GetRekordboxProcess(CancellationToken token)
    {
        var backoff = 10000;
        var attemptsLeft = 5;
        while (true)
        {
            token.ThrowIfCancellationRequested();
            try
            {
                // GetProcessesByName returns an empty array when nothing matches, so indexing it
                // throws IndexOutOfRangeException. That exception is the "not found" case.
                return System.Diagnostics.Process.GetProcessesByName("rekordbox")[0];
            }
            catch (IndexOutOfRangeException)
            {
                Log.Logger.Information("No Rekordbox instance found. Retrying in {0} seconds", backoff / 1000.0);
                attemptsLeft--;
                if (attemptsLeft <= 0)
                {
                    throw new OperationCanceledException();
                }

                await Task.Delay(backoff, token);
                // No cap is applied here; with five attempts the longest wait actually used is
                // 33750 ms.
                backoff = (int)(backoff * 1.5);
            }
        }
    }

    /// <summary>
    /// Each overload wraps the packet in a PipeMessage whose PacketType tells the pipe reader which
    /// payload type follows. The tag is OS2LDouble here, OS2L for strings and OS2LInt for ints. The
    /// overload then forwards the bare packet to the OS2L client unless os2l is false, which keeps
    /// status-only messages off the OS2L link.
    /// </summary>
    public void SendPacket(DoubleOS2L packet, bool os2l = true)
    {
        if (_server != null)
        {
            var pipePacket = JsonConvert.SerializeObject(new PipeMessage<DoubleOS2L>
                { PacketType = PipeMessageType.OS2LDouble, Value = packet });
            // The write is started but not awaited, so callers in the polling loop do not wait on
            // pipe I/O.
            _server.WriteAsync(pipePacket);
        }

        if (os2l)
        {
            _client?.SendOS2L(packet);
        }
    }

    /// <summary>
    /// Same as the double overload, tagged PipeMessageType.OS2L for string payloads.
    /// </summary>
    public void SendPacket(OS2LPacket<string> packet, bool os2l = true)
    {
        if (_server != null)
        {
            var pipePacket = JsonConvert.SerializeObject(new PipeMessage<OS2LPacket<string>>
                { PacketType = PipeMessageType.OS2L, Value = packet });
            _server.WriteAsync(pipePacket);
        }

        if (os2l)
        {
            _client?.SendOS2L(packet);
        }
    }

    /// <summary>
    /// Same again for int payloads, tagged PipeMessageType.OS2LInt.
    /// </summary>
    public void SendPacket(OS2LPacket<int> packet, bool os2l = true)
    {
        if (_server != null)
        {
            var pipePacket = JsonConvert.SerializeObject(new PipeMessage<OS2LPacket<int>>
                { PacketType = PipeMessageType.OS2LInt, Value = packet });
            _server.WriteAsync(pipePacket);
        }

        if (os2l)
        {
            _client?.SendOS2L(packet);
        }
    }

    /// <summary>
    /// Loads License.lic from the RbLighting folder under common application data. The license is
    /// accepted only when validation reports no failures: an expiry check against the current local
    /// time that applies only to Subscription licenses, and a signature check against the embedded
    /// public key. Any problem, including a missing or unreadable file, ends in LicenseException,
    /// which ExecuteAsync catches to stop quietly.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void VerifyLicense()
    {
        var commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        var licensePath = Path.Join(commonAppData, "RbLighting", "License.lic");

        try
        {
            var publicKeyString = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE85YkJFoJvkYuzMG/4r1nMI/xCLLFzqIWXw9kUXg3uhbVMKF8FYpZHpL3uLGkBmXrgoKKSAaD/yVIHQ/RGqncMQ==";
            var license = Standard.Licensing.License
                .Load(File.ReadAllText(licensePath));
            var validationFailures = license.Validate()
                .ExpirationDate(DateTime.Now)
                .When(lic => lic.Type == Standard.Licensing.LicenseType.Subscription)
                .And()
                .Signature(publicKeyString)
                .AssertValidLicense();
            // Each failure's message and resolution hint go to the console and the log. The
            // LicenseException thrown afterwards is caught just below and replaced by a new one
            // with the same text.
            if (validationFailures.Count() > 0)
            {
                foreach (var failure in validationFailures)
                {
                    Console.WriteLine("{0} - {1}", failure.Message, failure.HowToResolve);
                    Log.Logger.Warning("License warning: {0} - {1}", failure.Message, failure.HowToResolve);
                }
                Log.Logger.Error("License not valid");
                throw new LicenseException("License not valid");
            }
        }
        catch (Exception)
        {
            // Don't allow use to continue if license isn't valid
            Log.Logger.Error("License not valid");
            throw new LicenseException("License not valid");
        }
    }

    /// <summary>
    /// The order matters. The license is checked first, the OS2L search starts in the background,
    /// and the method then blocks until the process is found. Only after that is the pipe server
    /// created, so no pipe client can connect before RbBeatKeeper exists. The loop then runs once
    /// per interval until the host stops or the process exits.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            VerifyLicense();

            Log.Logger.Information("Service starting");
            // 16666.67 microseconds is one sixtieth of a second, so the loop targets 60 passes per
            // second.
            var interval = TimeSpan.FromMicroseconds(16666.666666666668);
            // True only on the first pass, so every value is sent once even if nothing reports a
            // change. It is cleared at the end of that pass.
            var sendInitial = true;

            // Cancels only the OS2L search, not the service. The pipe handler reassigns this
            // variable, and the lambdas capture the variable itself, so a later cancel reaches the
            // newest search.
            var localCancelSource = new CancellationTokenSource();

            var midiClock = new MIDIClock(0, 1);
            // Settings may be null. The MIDI device is set only when MIDI is enabled and an output
            // device index exists, while the clock itself is always created.
            var settings = Settings.LoadSettings();
            // Open MIDI
            if (settings is { MIDIEnabled: true })
            {
                if (settings.OutputDevice?.Index is { } outputDeviceIndex)
                {
                    midiClock.SetMIDIDevice(outputDeviceIndex);
                }
            }

            // Not awaited, because it is async void, so discovery and connection go on while the
            // process lookup below waits. The callback subscribes the connect and disconnect
            // handlers on whichever client is current when it runs.
            ConnectSoundSwitch(settings, () =>
            {
                if (_client != null)
                {
                    _client.OnDisconnect += OS2L_OnDisconnect;
                    _client.OnConnect += OS2L_OnConnect;
                }
            }, localCancelSource.Token);

            // Uses the host's stopping token. The OS2L search has its own token and is not
            // cancelled if this lookup throws.
            var process = await GetRekordboxProcess(stoppingToken);

            var rbBeatKeeper = new RbBeatKeeper(process);

            var stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            long lastTicks = 0;

            long lastUpdateNumber = 0;

            // Start RPC server
            _server = new PipeServer<string>("RbLighting");
            _server.AllowUsersReadWrite();

            // On each new connection, two packets are written through SendPacket with the OS2L
            // link left out. The first is the numeric OS2L status, taken from the client's
            // IsConnected rather than _soundSwitchStatus. The second is the version string, when
            // it is known.
            _server.ClientConnected += async (o, args) =>
            {
                Console.WriteLine($"Client {args.Connection.PipeName} is now connected!");

                SendPacket(new OS2LPacket<int>
                {
                    Event = "subscribed",
                    Trigger = "soundswitch_status",
                    Value = _client?.IsConnected == true ? 1 : 0
                }, false);

                if (rbBeatKeeper.State.RbVersion != null)
                {
                    SendPacket(new OS2LPacket<string>
                    {
                        Event = "subscribed",
                        Trigger = "rb_version",
                        Value = rbBeatKeeper.State.RbVersion
                    }, false);
                }
            };

            _server.ClientDisconnected += (o, args) =>
            {
                Console.WriteLine($"Client {args.Connection.PipeName} disconnected");
            };

            // Messages are command strings compared exactly, and unknown text does nothing.
            // Reloaded settings replace the captured local, so later ConnectSoundSwitch calls use
            // them, while a search already running keeps the settings object it was given.
            _server.MessageReceived += (sender, args) =>
            {
                Console.WriteLine($"Client {args.Connection.PipeName} says: {args.Message}");

                if (args.Message == "midi_settings_update")
                {
                    // Reloads all settings and applies the MIDI output device under the same
                    // conditions as at startup.
                    settings = Settings.LoadSettings();
                    // Open MIDI
                    if (settings is { MIDIEnabled: true })
                    {
                        if (settings.OutputDevice?.Index is { } outputDeviceIndex)
                        {
                            midiClock.SetMIDIDevice(outputDeviceIndex);
                        }
                    }
                }

                if (args.Message == "settings_update")
                {
                    settings = Settings.LoadSettings();
                }

                if (args.Message == "connect_soundswitch")
                {
                    Log.Logger.Information("Received SoundSwitch connection request");
                    // Stops any running search before starting a new one with a fresh token. An
                    // existing client is replaced only once the new attempt has an address and
                    // port.
                    localCancelSource?.Cancel();
                    localCancelSource = new CancellationTokenSource();
                    ConnectSoundSwitch(settings, () =>
                    {
                        if (_client != null)
                        {
                            _client.OnDisconnect += OS2L_OnDisconnect;
                            _client.OnConnect += OS2L_OnConnect;
                        }
                    }, localCancelSource.Token);
                }

                if (args.Message == "disconnect_soundswitch")
                {
                    Log.Logger.Information("Received SoundSwitch disconnection request");
                    // Stops a search that is still retrying and closes the current client, if
                    // there is one.
                    localCancelSource?.Cancel();
                    _client?.Disconnect();
                    // A search with no client yet raises no disconnect event, so it is sent here.
                    if (_soundSwitchStatus == ConnectionStatus.Connecting)
                    {
                        OS2L_OnDisconnect();
                    }
                }

                // Replies with a full snapshot: the text status, both decks' song and position,
                // and the play state only for decks whose State song value is not 0. The switch's
                // default arm throws, but all three enum values are listed.
                if (args.Message == "send_initial")
                {
                    Log.Logger.Information("Initial status requested.");
                    var statusPacket = new OS2LPacket<string>
                    {
                        Event = "subscribed",
                        Trigger = "soundswitch_status_new",
                        Value = _soundSwitchStatus switch
                        {
                            ConnectionStatus.Connecting => "connecting",
                            ConnectionStatus.Disconnected => "disconnected",
                            ConnectionStatus.Connected => "connected",
                            _ => throw new NotImplementedException()
                        }
                    };
                    SendPacket(statusPacket, false);

                    SendDeckSong(1, rbBeatKeeper);
                    SendDeckSong(2, rbBeatKeeper);

                    SendDeckPosition(1, rbBeatKeeper);
                    SendDeckPosition(2, rbBeatKeeper);

                    if (rbBeatKeeper.State.Deck1Song != 0)
                    {
                        SendDeckPlayState(1, rbBeatKeeper);
                    }

                    if (rbBeatKeeper.State.Deck2Song != 0)
                    {
                        SendDeckPlayState(2, rbBeatKeeper);
                    }
                }
            };

            _server.ExceptionOccurred += (o, args) => Console.WriteLine(args.Exception);

            // Started only after every handler is attached, so no early connection or message goes
            // unhandled.
            await _server.StartAsync();

            while (!stoppingToken.IsCancellationRequested)
            {
                // The deadline is fixed before the work, so the final wait covers only what
                // remains of the interval. If a pass takes 4 ms, the delay is about 12.67 ms.
                var nextExecutionTime = DateTime.UtcNow + interval;

                // Stopwatch ticks divided by 10. When Stopwatch.Frequency is 10 MHz that is
                // microseconds, so 166667 ticks since the last pass gives 16666.
                var delta = (stopwatch.ElapsedTicks - lastTicks) / 10;
                lastTicks = stopwatch.ElapsedTicks;

                // Frame counter starting at 1. The same number goes to Update and to ProcessQueue
                // within a pass.
                lastUpdateNumber++;

                try
                {
                    await rbBeatKeeper.Update(delta, lastUpdateNumber);
                }
                catch (RbNotReadyException)
                {
                    // Moving the deadline adds ten seconds to this pass's final wait. The change
                    // checks below still run on whatever state Update left.
                    nextExecutionTime += TimeSpan.FromSeconds(10);
                    Log.Logger.Information("Memory read failed, Rekordbox may not be ready. Waiting 10 seconds and retrying.");
                }
                catch (RbExitedException)
                {
                    // Ends the OS2L search and asks the host to stop. The break leaves the loop,
                    // so the finally block disposes the pipe server.
                    localCancelSource.Cancel();
                    _lifetime.StopApplication();
                    Log.Logger.Information("Rekordbox process has exited, terminating service.");
                    break;
                }
                catch (Exception e)
                {
                    // Any other error from Update is logged and the pass continues, so one failed
                    // read does not end the service.
                    Log.Logger.Error("Exception: {0}", e.ToString());
                }

                // The Changed flags come from RbBeatKeeper, and sendInitial forces each value out
                // on the first pass. These sends sit outside the try above, so their errors reach
                // the outer handler.
                if (rbBeatKeeper.Deck1Song.Changed || sendInitial)
                {
                    SendDeckSong(1, rbBeatKeeper);
                }

                if (rbBeatKeeper.Deck2Song.Changed || sendInitial)
                {
                    SendDeckSong(2, rbBeatKeeper);
                }

                if (rbBeatKeeper.Deck1Playing.Changed || sendInitial)
                {
                    SendDeckPlayState(1, rbBeatKeeper);
                }

                if (rbBeatKeeper.Deck2Playing.Changed || sendInitial)
                {
                    SendDeckPlayState(2, rbBeatKeeper);
                }

                // Deck 1's level goes out three times, as decks 1, 3 and 4, to pipe and OS2L
                // alike. The value is divided by 100, so 80 is sent as 0.8.
                if (rbBeatKeeper.Deck1Level.Changed || sendInitial)
                {
                    Log.Logger.Debug("Deck1 level state changed: {0}", rbBeatKeeper.Deck1Level.Value);
                    SendPacket(new DoubleOS2L
                    {
                        Event = "subscribed",
                        Trigger = $"deck 1 level",
                        Value = rbBeatKeeper.Deck1Level.Value / 100.0
                    });
                    SendPacket(new DoubleOS2L
                    {
                        Event = "subscribed",
                        Trigger = $"deck 3 level",
                        Value = rbBeatKeeper.Deck1Level.Value / 100.0
                    });
                    SendPacket(new DoubleOS2L
                    {
                        Event = "subscribed",
                        Trigger = $"deck 4 level",
                        Value = rbBeatKeeper.Deck1Level.Value / 100.0
                    });
                }

                // Deck 2 is sent only under its own number, scaled the same way.
                if (rbBeatKeeper.Deck2Level.Changed || sendInitial)
                {
                    Log.Logger.Debug("Deck2 level state changed: {0}", rbBeatKeeper.Deck2Level.Value);
                    SendPacket(new DoubleOS2L
                    {
                        Event = "subscribed",
                        Trigger = $"deck 2 level",
                        Value = rbBeatKeeper.Deck2Level.Value / 100.0
                    });
                }

                // The crossfader value is sent unscaled, unlike the deck levels.
                if (rbBeatKeeper.CrossfaderLevel.Changed || sendInitial)
                {
                    Log.Logger.Debug("Crossfader level state changed: {0}", rbBeatKeeper.CrossfaderLevel.Value.ToString("0.######"));
                    SendPacket(new DoubleOS2L
                    {
                        Event = "subscribed",
                        Trigger = $"crossfader",
                        Value = rbBeatKeeper.CrossfaderLevel.Value
                    });
                }

                // Deck 1's BPM is repeated for decks 3 and 4 as the level is, but sent unscaled.
                if (rbBeatKeeper.Deck1BPM.Changed || sendInitial)
                {
                    Log.Logger.Debug("Deck1 BPM state changed: {0}", rbBeatKeeper.Deck1BPM.Value);
                    SendPacket(new DoubleOS2L
                    {
                        Event = "subscribed",
                        Trigger = $"deck 1 get_bpm",
                        Value = rbBeatKeeper.Deck1BPM.Value
                    });
                    SendPacket(new DoubleOS2L
                    {
                        Event = "subscribed",
                        Trigger = $"deck 3 get_bpm",
                        Value = rbBeatKeeper.Deck1BPM.Value
                    });
                    SendPacket(new DoubleOS2L
                    {
                        Event = "subscribed",
                        Trigger = $"deck 4 get_bpm",
                        Value = rbBeatKeeper.Deck1BPM.Value
                    });
                }

                if (rbBeatKeeper.Deck2BPM.Changed || sendInitial)
                {
                    Log.Logger.Debug("Deck2 BPM state changed: {0}", rbBeatKeeper.Deck2BPM.Value);
                    SendPacket(new DoubleOS2L
                    {
                        Event = "subscribed",
                        Trigger = $"deck 2 get_bpm",
                        Value = rbBeatKeeper.Deck2BPM.Value
                    });
                }

                // Position goes out every pass while the deck plays with a song loaded, or when
                // Deck1Time.PeekChanged is set with a song loaded. On the first pass it is sent
                // even with no song.
                if (((rbBeatKeeper.Deck1Playing.Value && rbBeatKeeper.Deck1Song.Value != null)
                     || rbBeatKeeper.Deck1Time.PeekChanged && rbBeatKeeper.Deck1Song.Value != null) || sendInitial)
                {
                    SendDeckPosition(1, rbBeatKeeper);
                }

                if (((rbBeatKeeper.Deck2Playing.Value && rbBeatKeeper.Deck2Song.Value != null)
                     || rbBeatKeeper.Deck2Time.PeekChanged && rbBeatKeeper.Deck2Song.Value != null) || sendInitial)
                {
                    SendDeckPosition(2, rbBeatKeeper);
                }

                // Runs after all of this pass's sends, with the same frame number given to Update.
                _client?.ProcessQueue(lastUpdateNumber);
                sendInitial = false;

                // A zero or negative delay means the pass overran; the warning is logged and the
                // next pass starts at once. The wait is not tied to stoppingToken, so a stop is
                // noticed at the loop check after it ends.
                var delay = nextExecutionTime - DateTime.UtcNow;
                if (delay > TimeSpan.Zero)
                {
                    await Task.Delay(delay);
                }
                else
                {
                    _logger.LogWarning("Longer than interval! {0}", delay);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // ignored
        }
        catch (LicenseException)
        {
            // no-op, log catch above and allow use to dispose of server and stop application
        }
        catch (Exception e)
        {
            // Unexpected errors are logged. The process then waits for a line on standard input
            // before exiting with code 1.
            _logger.LogError(e, "{Message}", e.Message);
            Console.ReadLine();
            Environment.Exit(1);
        }
        finally
        {
            // _server stays null when the license check or the process lookup failed, so there is
            // nothing to dispose then.
            if (_server != null)
                await _server.DisposeAsync();
        }

        // Reached after cancellation, a license failure or the loop ending, and ends the host.
        // After a process exit, this repeats the request made inside the loop.
        _lifetime.StopApplication();
    }

    /// <summary>
    /// Sends the deck's title to pipe and OS2L and its artist to pipe only. When the song has a
    /// file name, it also sends the SOUNDSWITCH_ID field and the file path. Deck 1's ID and path
    /// are repeated for decks 3 and 4 through SendPacket, so pipe clients receive those copies too.
    /// Any deck number other than 1 or 2 throws NotImplementedException.
    /// </summary>
    private void SendDeckSong(int deckNum, RbBeatKeeper rbBeatKeeper)
    {
        var deckSong = deckNum switch
        {
            1 => rbBeatKeeper.Deck1Song.Value,
            2 => rbBeatKeeper.Deck2Song.Value,
            _ => throw new NotImplementedException()
        };
        // This State value is only logged here; send_initial tests the same field against 0.
        var deckSongCue = deckNum switch
        {
            1 => rbBeatKeeper.State.Deck1Song,
            2 => rbBeatKeeper.State.Deck2Song,
            _ => throw new NotImplementedException()
        };

        Log.Logger.Debug("Song {0} changed: {1} ({2})", deckNum, deckSong?.Title, deckSongCue);

        // A null song still sends a packet, with a null title.
        SendPacket(new OS2LPacket<string>
        {
            Event = "subscribed",
            Trigger = $"deck {deckNum} song_title",
            Value = deckSong?.Title
        });

        SendPacket(new OS2LPacket<string>
        {
            Event = "subscribed",
            Trigger = $"deck {deckNum} song_artist",
            Value = deckSong?.ArtistName
        }, os2l: false);
        
        if (deckSong?.Filename != null)
        {
            Log.Logger.Debug("Song {0} analysis path: {1}", deckNum, deckSong?.AnalysisPath);
            // Sent unchanged when the file has no SOUNDSWITCH_ID field.
            var soundSwitchID = "{00000000-0000-0000-0000-000000000000}";
            try
            {
                // Tags are read from the audio file on every song change. Only a missing field is
                // caught, so other read errors reach the caller.
                var atlTrack = new ATL.Track(deckSong.Filename, true);
                soundSwitchID = atlTrack.AdditionalFields["SOUNDSWITCH_ID"];

            }
            catch (KeyNotFoundException)
            {
                
            }
            Log.Logger.Debug("Song {0} SoundSwitch ID: {1}", deckNum, soundSwitchID);
            
            SendPacket(new OS2LPacket<string>
            {
                Event = "subscribed",
                Trigger = $"deck {deckNum} get_text '%SOUNDSWITCH_ID'",
                Value = soundSwitchID
            });

            if (deckNum == 1)
            {
                SendPacket(new OS2LPacket<string>
                {
                    Event = "subscribed",
                    Trigger = $"deck 3 get_text '%SOUNDSWITCH_ID'",
                    Value = soundSwitchID
                });
                SendPacket(new OS2LPacket<string>
                {
                    Event = "subscribed",
                    Trigger = $"deck 4 get_text '%SOUNDSWITCH_ID'",
                    Value = soundSwitchID
                });
            }

            SendPacket(new OS2LPacket<string>
            {
                Event = "subscribed",
                Trigger = $"deck {deckNum} get_filepath",
                Value = deckSong.Filename
            });

            if (deckNum == 1)
            {
                SendPacket(new OS2LPacket<string>
                {
                    Event = "subscribed",
                    Trigger = $"deck 3 get_filepath",
                    Value = deckSong.Filename
                });
                SendPacket(new OS2LPacket<string>
                {
                    Event = "subscribed",
                    Trigger = $"deck 4 get_filepath",
                    Value = deckSong.Filename
                });
            }
        }
    }

    /// <summary>
    /// Sends a deck's beat position and elapsed time to pipe and OS2L. For deck 1, the copies for
    /// decks 3 and 4 go to the OS2L client only, not to pipe clients.
    /// </summary>
    private void SendDeckPosition(int deckNum, RbBeatKeeper rbBeatKeeper)
    {
        var deckBeatPosition = deckNum switch
        {
            1 => rbBeatKeeper.Deck1BeatPosition,
            2 => rbBeatKeeper.Deck2BeatPosition,
            _ => throw new NotImplementedException()
        };
        var deckTime = deckNum switch
        {
            1 => rbBeatKeeper.State.Deck1Time,
            2 => rbBeatKeeper.State.Deck2Time,
            _ => throw new NotImplementedException()
        };

        SendPacket(new DoubleOS2L
        {
            Event = "subscribed",
            Trigger = $"deck {deckNum} get_beatpos",
            Value = deckBeatPosition
        });

        // Scaled by 1000 and truncated toward zero, so 83.2519 becomes 83251.
        var deckTimeMs = (int)(deckTime * 1000);
        SendPacket(new OS2LPacket<int>
        {
            Event = "subscribed",
            Trigger = $"deck {deckNum} get_time elapsed absolute",
            Value = deckTimeMs
        });

        if (deckNum == 1)
        {
            _client?.SendOS2L(new DoubleOS2L
            {
                Event = "subscribed",
                Trigger = $"deck 3 get_beatpos",
                Value = deckBeatPosition
            });

            _client?.SendOS2L(new DoubleOS2L
            {
                Event = "subscribed",
                Trigger = $"deck 4 get_beatpos",
                Value = deckBeatPosition
            });

            _client?.SendOS2L(new OS2LPacket<int>
            {
                Event = "subscribed",
                Trigger = $"deck 3 get_time elapsed absolute",
                Value = deckTimeMs
            });

            _client?.SendOS2L(new OS2LPacket<int>
            {
                Event = "subscribed",
                Trigger = $"deck 4 get_time elapsed absolute",
                Value = deckTimeMs
            });
        }
    }

    /// <summary>
    /// Sends a deck's play state as the on/off text from OS2LHelper.BooleanToOnOff. Deck 1's copies
    /// for decks 3 and 4 go to the OS2L client only.
    /// </summary>
    private void SendDeckPlayState(int deckNum, RbBeatKeeper rbBeatKeeper)
    {
        var deckState = deckNum switch
        {
            1 => rbBeatKeeper.Deck1Playing.Value,
            2 => rbBeatKeeper.Deck2Playing.Value,
            _ => throw new NotImplementedException()
        };

        Log.Logger.Debug("Deck {0} play state changed: {1}", deckNum, deckState);

        SendPacket(new OS2LPacket<string>
        {
            Event = "subscribed",
            Trigger = $"deck {deckNum} play",
            Value = OS2LHelper.BooleanToOnOff(deckState)
        });

        if (deckNum == 1)
        {
            _client?.SendOS2L(new OS2LPacket<string>
            {
                Event = "subscribed",
                Trigger = $"deck 3 play",
                Value = OS2LHelper.BooleanToOnOff(deckState)
            });
            _client?.SendOS2L(new OS2LPacket<string>
            {
                Event = "subscribed",
                Trigger = $"deck 4 play",
                Value = OS2LHelper.BooleanToOnOff(deckState)
            });
        }
    }
}
