/*
 * Reads deck state directly from the memory of a running Rekordbox process. The constructor finds
 * the base address of rekordbox.exe, creates a MemoryReader for the process and picks an Offsets
 * set from the executable's file version. Each Update then reads every value at that base with the
 * offsets configured for that version, refreshing BPM, song ids, levels, play time, tempo scale,
 * play state and, when the offsets enable it, analysis file paths. The properties keep the last
 * values read until the next Update.
 */
using System.Diagnostics;
using System.Diagnostics.Tracing;

namespace RbService
{
    public class RbState
    {
        public int MasterIndex { get; private set; }
        public int Deck1Beats { get; private set; }
        public int Deck2Beats { get; private set; }

        public int MasterBeats { get; private set; }

        public int Deck1Bars { get; private set; }
        public int Deck2Bars { get; private set; }

        public double Deck1BPM { get; private set; }
        public double Deck2BPM { get; private set; }
        public float MasterBPM { get; private set; }

        public int Deck1Song { get; private set; }
        public int Deck2Song { get; private set; }

        public double Deck1Level { get; private set; }
        public double Deck2Level { get; private set; }
        public double CrossfaderLevel { get; private set; }

        public double Deck1Time { get; private set; }
        public double Deck2Time { get; private set; }

        public float Deck1Scale { get; private set; }
        public float Deck2Scale { get; private set; }

        public bool Deck1Playing { get; private set; }
        public bool Deck2Playing { get; private set; }


        public string? Deck1Anlz { get; private set; }
        public string? Deck2Anlz { get; private set; }
        public string? Deck3Anlz { get; private set; }
        public string? Deck4Anlz { get; private set; }

        /// <summary>
        /// Set true on the first Update whose offsets enable analysis paths, and never reset.
        /// RbBeatKeeper uses it to choose how songs are resolved.
        /// </summary>
        public bool UsingAnlz { get; private set; }

        private IntPtr _baseAddress;

        private MemoryReader _reader;
        private Offsets _offsets;

        public string? RbVersion { get; private set; }


        public RbState(Process target)
        {
            // MainModule can be null, so fileVersion may be null; it is passed to Offsets and
            // stored as it is.
            string? fileVersion = target.MainModule?.FileVersionInfo.FileVersion;

            // Throws if no module named rekordbox.exe is loaded in the target, so the object
            // cannot be built for other processes.
            _baseAddress = GetModuleBaseAddress(target, "rekordbox.exe");
    
            _reader = new MemoryReader(target);
            _offsets = new Offsets(fileVersion);

            RbVersion = fileVersion;


        }

        /// <summary>
        /// All properties hold their defaults until this first runs. The BPM, song, level,
        /// crossfader and time reads are not guarded, so any exception from them leaves Update.
        /// Scale and play state keep their previous values when a safe read returns null or throws
        /// RbMemoryReadException.
        /// </summary>
        public void Update()
        {

                // Depending on the version, BPM is stored as either float or double, and the float
                // is widened to double.
                if (_offsets.BPMFloat)
                {
                    Deck1BPM = _reader.ReadMemory<float>(_baseAddress, _offsets.Deck1BPM.Offsets);
                    Deck2BPM = _reader.ReadMemory<float>(_baseAddress, _offsets.Deck2BPM.Offsets);

                } else
                {
                    Deck1BPM = _reader.ReadMemory<double>(_baseAddress, _offsets.Deck1BPM.Offsets);
                    Deck2BPM = _reader.ReadMemory<double>(_baseAddress, _offsets.Deck2BPM.Offsets);
                }

                Deck1Song = _reader.ReadMemory<Int32>(_baseAddress, _offsets.Deck1Song.Offsets);
                Deck2Song = _reader.ReadMemory<Int32>(_baseAddress, _offsets.Deck2Song.Offsets);

                Deck1Level = _reader.ReadMemory<double>(_baseAddress, _offsets.Deck1Level.Offsets);
                Deck2Level =_reader.ReadMemory<double>(_baseAddress, _offsets.Deck2Level.Offsets);

                CrossfaderLevel = _reader.ReadMemory<double>(_baseAddress, _offsets.CrossfaderLevel.Offsets);

                // In Time44 versions the play position is a sample count, converted to seconds at
                // 44100 per second: 2,646,000 samples gives 60.0 s.
                if (_offsets.Time44)
                {
                    Deck1Time = _reader.ReadMemory<int>(_baseAddress, _offsets.Deck1Time44.Offsets) / 44100.0;
                    Deck2Time = _reader.ReadMemory<int>(_baseAddress, _offsets.Deck2Time44.Offsets) / 44100.0;
                } else 
                {
                    Deck1Time = _reader.ReadMemory<double>(_baseAddress, _offsets.Deck1Time.Offsets);
                    Deck2Time = _reader.ReadMemory<double>(_baseAddress, _offsets.Deck2Time.Offsets);

                }


                // Each deck has its own try block, so a failure on one deck doesn't skip the
                // other. Within a block, an exception from the scale read also skips the
                // play-state read.
                try { 

                    var scaleData = _reader.ReadMemorySafe<float>(_baseAddress, _offsets.Deck1Scale.Offsets);
                    if (scaleData != null) Deck1Scale = scaleData.Value;


                    var playData = _reader.ReadMemorySafe<RbService.Bool>(_baseAddress, _offsets.Deck1Playing.Offsets);
                    // Only the Bool struct's b byte is used, and BitConverter.ToBoolean treats any
                    // nonzero byte as true.
                    if (playData != null) Deck1Playing = BitConverter.ToBoolean(new byte[] { playData.Value.b }, 0);
                }
                catch (RbMemoryReadException)
                {
                }

                try { 
                    var scaleData2 = _reader.ReadMemorySafe<float>(_baseAddress, _offsets.Deck2Scale.Offsets);
                    if (scaleData2 != null) Deck2Scale = scaleData2.Value;


                    var playData2 = _reader.ReadMemorySafe<RbService.Bool>(_baseAddress, _offsets.Deck2Playing.Offsets);
                    if (playData2 != null) Deck2Playing = BitConverter.ToBoolean(new byte[] { playData2.Value.b }, 0);
                }
                catch (RbMemoryReadException)
                {
                }

                if (_offsets.UseAnlzPath)
                {
                    UsingAnlz = true;
                    // All four deck paths are refreshed on every Update in this mode, though
                    // RbBeatKeeper uses only decks 1 and 2.
                    Deck1Anlz = _reader.ReadNullTerminatedString(_baseAddress, 1000, _offsets.Deck1Anlz.Offsets);
                    Deck2Anlz = _reader.ReadNullTerminatedString(_baseAddress, 1000, _offsets.Deck2Anlz.Offsets);
                    Deck3Anlz = _reader.ReadNullTerminatedString(_baseAddress, 1000, _offsets.Deck3Anlz.Offsets);
                    Deck4Anlz = _reader.ReadNullTerminatedString(_baseAddress, 1000, _offsets.Deck4Anlz.Offsets);
            }
           
        }

        /// <summary>
        /// Gets the base address of the specified module within a running process.
        /// </summary>
        /// <param name="process">The process to check.</param>
        /// <param name="moduleName">The name of the module (e.g., "mydll.dll").</param>
        /// <returns>The base address of the module as an IntPtr.</returns>
        public static IntPtr GetModuleBaseAddress(Process process, string moduleName)
        {
            // Returns the first module whose name matches ignoring case. When none matches it
            // throws instead of returning IntPtr.Zero.
            foreach (ProcessModule module in process.Modules)
            {
                if (string.Equals(module.ModuleName, moduleName, StringComparison.OrdinalIgnoreCase))
                {
                    return module.BaseAddress;
                }
            }

            throw new Exception($"Module '{moduleName}' not found in process '{process.ProcessName}'.");
        }


    }
}
