/*
 * Turns raw deck readings from RbState into change-tracked values. Each Update call refreshes
 * RbState, then copies its fields into State, DoubleState and FloatState wrappers that record
 * whether a value really changed. When a deck's song id changes, it resolves the id into an
 * RbSong, either from the local Rekordbox database or, in analysis-path mode, from a device
 * library opened at the root of the path. For each playing deck it then works out a beat position
 * from time, BPM, scale and the beat grid's first beat. Readers of the Changed properties clear
 * those flags, so each change is reported once.
 */
using Microsoft.Extensions.Configuration.UserSecrets;
using Rb.Shared.Database;
using RbShared.Database;
using Serilog;
using System.Diagnostics;
using System.Security.Principal;

namespace RbService
{
    /// <summary>
    /// Remembers whether the value changed since Changed was last read, and assigning an equal
    /// value leaves the flag alone. Because this is a mutable struct, it must be used through a
    /// field or variable: reading Changed on a copy clears only the copy's flag.
    /// </summary>
    public struct State<T>
    {
        private T _value;
        private bool _changed;

        public T Value
        {
            get =>_value;
            set
            {
                // Mark as changed if the new value differs from the current value.
                if (!EqualityComparer<T>.Default.Equals(_value, value))
                {
                    _changed = true;
                }
                // Update the value regardless.
                _value = value;
            }
        }
        /// <summary>
        /// Reading this consumes the change, so a second read in the same tick returns false.
        /// </summary>
        public bool Changed
        {
            get
            {
                // Reset the changed flag upon reading.
                bool changed = _changed;
                _changed = false;
                return changed;
            }
        }
        /// <summary>
        /// Reads the flag without clearing it, for checks that must not consume the change.
        /// </summary>
        public bool PeekChanged => _changed;
    }

    /// <summary>
    /// Works like State&lt;double&gt;, except that differences of 0.001 or less do not set the
    /// flag.
    /// </summary>
    public struct DoubleState
    {
        private double _value;
        private bool _changed;

        public double Value
        {
            get => _value;
            set
            {
                // The comparison is against the last stored value, which is updated even when the
                // flag stays clear. After 120.0, setting 120.0005 stores it without flagging, and
                // steps of 0.0005 never flag however far they drift.
                if (Math.Abs(_value - value) > .001)
                {
                    _changed = true;
                }
                _value = value; 
            }
        }
        public bool Changed
        {
            get
            {
                // Reset the changed flag upon reading.
                bool changed = _changed;
                _changed = false;
                return changed;
            }
        }
        public bool PeekChanged => _changed;
    }

    /// <summary>
    /// Float version of DoubleState with the same 0.001 threshold. The difference is computed in
    /// float and widened to double for the comparison.
    /// </summary>
    public struct FloatState
    {
        private float _value;
        private bool _changed;

        public float Value
        {
            get => _value;
            set
            {
                if (Math.Abs(_value - value) > .001)
                {
                    _changed = true;
                }
                _value = value;
            }
        }
        public bool Changed
        {
            get
            {
                // Reset the changed flag upon reading.
                bool changed = _changed;
                _changed = false;
                return changed;
            }
        }
        public bool PeekChanged => _changed;
    }


    public class RbBeatKeeper
    {
        RbState _state;
        public RbState State => _state;

        RbDatabase _database;
        public RbDatabase Database => _database;

        public State<RbSong> Deck1Song;
        public State<RbSong> Deck2Song;

        /// <summary>
        /// These private ids act as change detectors: a new id triggers a song lookup in Update,
        /// while Deck1Song and Deck2Song hold the resolved result.
        /// </summary>
        State<int> Deck1SongId;
        State<int> Deck2SongId;

        public State<int> Deck1Beats;
        public State<int> Deck2Beats;

        public DoubleState Deck1Level;
        public DoubleState Deck2Level;
        public DoubleState CrossfaderLevel;

        public DoubleState Deck1BPM;
        public DoubleState Deck2BPM;

        public State<bool> Deck1Playing;
        public State<bool> Deck2Playing;

        public DoubleState Deck1Time;
        public DoubleState Deck2Time;

        /// <summary>
        /// Beat positions are plain doubles without change tracking. They are updated only while
        /// the deck plays, so they keep their last value once it stops.
        /// </summary>
        public double Deck1BeatPosition;
        public double Deck2BeatPosition;

        /// <summary>
        /// Finds the Rekordbox data folder of the Windows user behind the process. The user name
        /// for the process's session comes from WinHelpers, is turned into a SID string, and the
        /// SID's roaming AppData path is then asked for. The database is opened under
        /// Pioneer\Rekordbox inside that path.
        /// </summary>
        public RbBeatKeeper(Process rb)
        {

            _state = new RbState(rb);

            NTAccount account = new NTAccount(WinHelpers.GetUsername(rb.SessionId, true));
            // NTAccount.Translate throws IdentityNotMappedException when the name maps to no
            // account, so construction can fail here before the appdata check.
            string strSid = ((SecurityIdentifier)account.Translate(typeof(SecurityIdentifier))).ToString();
            var appdata = WinHelpers.GetRoamingAppData(strSid);
            
            if (appdata == null)
            {
                throw new Exception("Could not locate appdata for Rekordbox user");
            }

            _database = new RbDatabase(System.IO.Path.Combine(appdata, "Pioneer", "Rekordbox"));
        }

        /// <summary>
        /// Resolves a song in analysis-path mode. An id of 0 means an empty deck and returns null.
        /// Ids above 10000 are looked up in the cached Songs dictionary first and then queried from
        /// the database. Other ids are read from an RbOLDatabase opened at the root of the analysis
        /// path. A song that can't be found throws RbSongLoadException, which Update catches.
        /// </summary>
        private RbSong? RetrieveSong(int songId, string anlzPath)
        {
            if (songId == 0)
                return null;

            RbSong? song;
            if (songId > 10000)
            {
                if (_database.Songs.TryGetValue(songId, out song))
                {
                    return song;
                }
                else
                {
                    song = _database.GetSong(songId);
                    if (song == null)
                    {
                        throw new RbSongLoadException("Song could not be loaded from live database");
                    }
                    else
                    {
                        return song;
                    }
                }
            }
            else
            {

                // The full path is built so that GetPathRoot returns its drive root: for example,
                // E:\a\b.DAT gives E:\.
                var path = Path.GetFullPath(anlzPath);
                var root = Path.GetPathRoot(path);

                if (root != null)
                {
                    // A new RbOLDatabase is opened on every such lookup, and nothing is cached
                    // here.
                    RbOLDatabase oldatabase = new RbOLDatabase(root);
                    var thesong = oldatabase.GetSong(songId);
                    if (thesong != null)
                    {
                        return thesong;
                    }
                    else
                    {
                        throw new RbSongLoadException("DeviceLibrary returned no song");
                    }
                }
                else
                {
                    throw new RbSongLoadException("Could not get analysis path root");
                }

            }
         
        }


        /// <summary>
        /// Call this once per tick. It reads fresh values from RbState and assigns them to the
        /// trackers. Song resolution depends on the id trackers' Changed flags, and reading a flag
        /// clears it, so the id checks must stay the first reads of those flags.
        /// </summary>
        public async Task Update(long delta, long updateNumber)
        {
            _state.Update();

            // The id is assigned before Changed is tested, so a new id leads to exactly one
            // lookup, while the same id on later ticks leaves the flag clear.
            Deck1SongId.Value = _state.Deck1Song;
            Deck2SongId.Value = _state.Deck2Song;

            if (Deck1SongId.Changed)
            {
                // Analysis-path mode goes through RetrieveSong and its exceptions. Otherwise the
                // cached Songs dictionary is tried first, then a direct query, and an id of 0
                // leaves the deck song null.
                if (_state.UsingAnlz)
                {
                    try
                    {

                        Deck1Song.Value = RetrieveSong(Deck1SongId.Value, _state.Deck1Anlz);
                    } catch (RbSongLoadException ex)
                    {
                        Log.Logger.Warning("Could not load song on Deck1: {0}", ex.Message);
                        // Setting null on failure drops the previous song, so the beat-position
                        // math falls back to a first beat of 0.
                        Deck1Song.Value = null;
                    }
                }
                else
                {
                    if (_database.Songs.TryGetValue(Deck1SongId.Value, out RbSong? song))
                    {
                        Deck1Song.Value = song;
                    }
                    else
                    {
                        // Null is set first so that a failed lookup doesn't keep the song that was
                        // loaded before.
                        Deck1Song.Value = null;
                        if (Deck1SongId.Value != 0)
                        {
                            var dbsong = _database.GetSong(Deck1SongId.Value);
                            if (dbsong != null)
                                Deck1Song.Value = dbsong;
                            else
                                Console.WriteLine("Could not load song");
                        }
                    }
                }
            }



            if (Deck2SongId.Changed)
            {
                if (_state.UsingAnlz)
                {
                    try
                    {
                        Deck2Song.Value = RetrieveSong(Deck2SongId.Value, _state.Deck2Anlz);
                    }
                    catch (RbSongLoadException ex)
                    {
                        Log.Logger.Warning("Could not load song on Deck2: {0}", ex.Message);
                        Deck2Song.Value = null;
                    }
                }
                else
                {
                    if (_database.Songs.TryGetValue(Deck2SongId.Value, out RbSong? song))
                    {
                        Deck2Song.Value = song;
                    }
                    else
                    {
                        Deck2Song.Value = null;
                        if (Deck2SongId.Value != 0)
                        {
                            var dbsong = _database.GetSong(Deck2SongId.Value);
                            if (dbsong != null)
                                Deck2Song.Value = dbsong;
                            else
                                Console.WriteLine("Could not load song.");
                        }
                    }
                }
            }

            Deck1Level.Value = _state.Deck1Level;
            Deck2Level.Value = _state.Deck2Level;
            CrossfaderLevel.Value = _state.CrossfaderLevel;


            // Combines bars and beats into one count at four beats per bar: bar 3, beat 2 gives
            // 14.
            Deck1Beats.Value = _state.Deck1Bars * 4 + _state.Deck1Beats;
            Deck2Beats.Value = _state.Deck2Bars * 4 + _state.Deck2Beats;

            Deck1BPM.Value = _state.Deck1BPM;
            Deck2BPM.Value = _state.Deck2BPM;

            Deck1Playing.Value = _state.Deck1Playing;
            Deck2Playing.Value = _state.Deck2Playing;

            Deck1Time.Value = _state.Deck1Time;
            Deck2Time.Value = _state.Deck2Time;

          // Beat position is the milliseconds elapsed since the first beat multiplied by beats per
          // millisecond. For example, at 30 s, 120 BPM, scale 1 and a first beat at 500 ms, the
          // result is (30000 − 500) × 120 / 60 / 1000 = 59 beats. The scale stays 0 until a scale
          // read succeeds, which makes the factor infinite, because double division does not
          // throw.
          if (Deck1Playing.Value)
          {
            double timeInSongMs = _state.Deck1Time * 1000;

                // Calculate conversion factor from milliseconds to beats.
            double conversionFactor = (Deck1BPM.Value / _state.Deck1Scale) / 60.0 / 1000.0;
                // A missing song, analysis or beat grid falls back to 0, which measures from the
                // start of the track. FirstBeat is treated as milliseconds because it is
                // subtracted from a millisecond time.
                int firstBeat = Deck1Song.Value?.Analysis?.BeatGrid?.FirstBeat ?? 0;



                Deck1BeatPosition = (timeInSongMs - firstBeat) * conversionFactor;

          }
            // Same calculation as for deck 1, using deck 2's time, BPM, scale and beat grid.
            if (Deck2Playing.Value == true)
            {
                double timeInSongMs = _state.Deck2Time * 1000;

                // Calculate conversion factor from milliseconds to beats.
                double conversionFactor = (Deck2BPM.Value / _state.Deck2Scale) / 60.0 / 1000.0;

                int firstBeat = Deck2Song.Value?.Analysis?.BeatGrid?.FirstBeat ?? 0;

                Deck2BeatPosition = (timeInSongMs - firstBeat) * conversionFactor;
            }
            


        }
    }


    #region Exceptions
    public class RbExitedException : Exception
    {
        public RbExitedException()
            : base("Rekordbox process no longer exists") { }
    }

    public class RbNotReadyException : Exception
    {
        public RbNotReadyException()
            : base("Rekordbox process not ready") { }
    }

    public class RbMemoryReadException : Exception
    {
        /// <summary>
        /// The Windows error code is wrapped as a Win32Exception inner exception, whose message
        /// describes that code.
        /// </summary>
        public RbMemoryReadException(UInt32 error)
            : base("Failed to read Rekordbox memory", new System.ComponentModel.Win32Exception((int)error))
        {
        }
    }

    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message) { }
    }

    /// <summary>
    /// Thrown by RetrieveSong and caught separately for each deck in Update, where it is logged and
    /// the deck's song is cleared.
    /// </summary>
    public class RbSongLoadException : Exception
    {
        public RbSongLoadException(string message) : base(message) { }
    }
    #endregion
}
