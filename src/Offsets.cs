/*
 * Builds a fixed table of Pointer objects, each made from a hard-coded list of integers, plus
 * three boolean flags, all chosen by an exact match on the version string given to the
 * constructor. Nine version strings are recognised, and any other string, null included, reaches
 * the default branch and throws, so no instance exists for an unknown version. The cases do not
 * fill the same fields: a field that a case skips keeps its default value, and each flag starts
 * false and becomes true only in the cases that assign it. The class only stores these values and
 * never reads the flags or uses the pointers, leaving both to the code that holds the instance.
 */
using System;
using System.Collections.Generic;

namespace RbService
{
    /// <summary>
    /// Plain holder with public, mutable fields and no other members besides the constructor; every
    /// value is set once there, but other code can still overwrite any field after construction.
    /// </summary>
    class Offsets
    {
        public Pointer Deck1Bar;
        public Pointer Deck1Beat;
        /// <summary>
        /// Mirrors Deck1Bar with 296 as the second entry; it has the same two-version coverage.
        /// </summary>
        public Pointer Deck2Bar;
        public Pointer Deck2Beat;
        public Pointer MasterDeckBPM;
        public Pointer MasterDeckIndex;
        public Pointer Deck1Song;
        /// <summary>
        /// Assigned in every case. It differs from Deck1Song by 8 in one entry, the third in most
        /// cases (56 against 64, 80 against 88) but the second in 7.2.5.0.
        /// </summary>
        public Pointer Deck2Song;
        /// <summary>
        /// Assigned in every case as a seven-entry list; Deck1Level and Deck2Level always differ
        /// only in the fourth entry, 40 against 48.
        /// </summary>
        public Pointer Deck1Level;
        public Pointer Deck2Level;
        public Pointer CrossfaderLevel;
        public Pointer Deck1Time;
        public Pointer Deck2Time;

        /// <summary>
        /// Starts false, but every one of the nine cases sets it true before breaking, and the
        /// default case throws, so a freshly constructed instance always holds true.
        /// </summary>
        public bool Time44 = false;
        /// <summary>
        /// Assigned in every case; in each case it shares its first entry with the deck playing
        /// pointers, and the deck 2 list differs by 8 in the second entry.
        /// </summary>
        public Pointer Deck1Time44;
        public Pointer Deck2Time44;

        public Pointer Deck1BPM;
        public Pointer Deck2BPM;

        public bool BPMFloat = false;

        /// <summary>
        /// Assigned in every case. In the 6.8.x cases the two decks differ in the second entry (240
        /// against 248); in the 7.x cases they differ in the third entry (80 against 88).
        /// </summary>
        public Pointer Deck1Scale;
        public Pointer Deck2Scale;

        /// <summary>
        /// Four playing pointers exist where most other readings have two. All four are assigned in
        /// every case, and the decks step by 8 in one entry of the list.
        /// </summary>
        public Pointer Deck1Playing;
        public Pointer Deck2Playing;
        public Pointer Deck3Playing;
        public Pointer Deck4Playing;

        public bool UseAnlzPath = false;
        /// <summary>
        /// In every case that sets the Anlz pointers, the four decks share the first entry, use 8,
        /// 16, 24 and 32 as the second, and end with 0.
        /// </summary>
        public Pointer Deck1Anlz;
        public Pointer Deck2Anlz;
        public Pointer Deck3Anlz;
        public Pointer Deck4Anlz;

        /// <summary>
        /// Fills the fields for one version string. The switch compares whole strings with exact,
        /// case-sensitive matching, so a version written with a different number of parts or with
        /// extra spaces will not match, and null falls through to default.
        /// </summary>
        public Offsets(string rbVersion)
        {
            // Each case assigns only the fields it knows and then breaks; no case falls through
            // into another, so values from one version never mix with those of a neighbouring
            // case.
            switch (rbVersion)
            {
                // Fills every Pointer field except the four Anlz ones, and sets Time44 but neither
                // BPMFloat nor UseAnlzPath.
                case "6.8.4.0":
                    // The bar and beat lists share their first entry with MasterDeckIndex and both
                    // deck BPM lists in this case, and each list is built new, so no two Pointer
                    // objects receive the same List instance.
                    Deck1Bar = new Pointer(new List<int>()
                    {
                    71562704,
                    288,
                    7704,
                    });

                    Deck1Beat = new Pointer(new List<int>()
                    {
                    71562704,
                    288,
                    7708,
                    });

                    Deck2Bar = new Pointer(new List<int>()
                    {
                    71562704,
                    296,
                    7704,
                    });

                    Deck2Beat = new Pointer(new List<int>()
                    {
                    71562704,
                    296,
                    7708,
                    });

                    // Unlike the bar and beat lists, this one starts from a different first entry
                    // and has five entries, the fourth of which is 0.
                    MasterDeckBPM = new Pointer(new List<int>()
                    {
                    71565792,
                    40,
                    248,
                    0,
                    296,
                    });

                    MasterDeckIndex = new Pointer(new List<int>()
                    {
                    71562704,
                    624,
                    412,
                    });

                    // The two song lists share their first two entries and end in 968; they differ
                    // only in the third entry, 80 against 88.
                    Deck1Song = new Pointer(new List<int>()
                    {
                    70416032,
                    424,
                    80,
                    968,
                    });

                    Deck2Song = new Pointer(new List<int>()
                    {
                    70416032,
                    424,
                    88,
                    968,
                    });

                    // The first three entries are the same for both decks; the split comes at the
                    // fourth entry, after which the last three entries (24, 224, 176) match again.
                    Deck1Level = new Pointer(new List<int>()
                    {
                    71269008,
                    232,
                    448,
                    40,
                    24,
                    224,
                    176,
                    });

                    Deck2Level = new Pointer(new List<int>()
                    {
                    71269008,
                    232,
                    448,
                    48,
                    24,
                    224,
                    176,
                    });

                    CrossfaderLevel = new Pointer(new List<int>()
                    {
                    71154352,
                    144,
                    88,
                    712,
                    });

                    // Deck1Time, Deck2Time, the Time44 pair and the four playing lists all begin
                    // with 71613848 in this case, and in each group deck 2 replaces the second
                    // entry 0 with 8.
                    Deck1Time = new Pointer(new List<int>()
                    {
                    71613848,
                    0,
                    568,
                    312,
                    });

                    Deck2Time = new Pointer(new List<int>()
                    {
                    71613848,
                    8,
                    568,
                    312,
                    });

                    // Shares its first three entries with Deck1Playing and differs only in the
                    // last, 20 against 16.
                    Deck1Time44 = new Pointer(new List<int>()
                    {
                    71613848,
                    0,
                    496,
                    20,
                    });

                    Deck2Time44 = new Pointer(new List<int>()
                    {
                    71613848,
                    8,
                    496,
                    20,
                    });

                    // The only flag this case turns on, which leaves BPMFloat and UseAnlzPath at
                    // false.
                    Time44 = true;

                    // Seven entries, the longest BPM list in the file; it shares the first entry
                    // with the bar and beat lists, and deck 2 changes only the second entry, 16 to
                    // 24.
                    Deck1BPM = new Pointer(new List<int>()
                    {
                    71562704,
                    16,
                    64,
                    0,
                    88,
                    632,
                    176,
                    });

                    Deck2BPM = new Pointer(new List<int>()
                    {
                    71562704,
                    24,
                    64,
                    0,
                    88,
                    632,
                    176,
                    });

                    // Both deck scale lists end in 2068 and differ only in the second entry, 240
                    // against 248.
                    Deck1Scale = new Pointer(new List<int>()
                    {
                    71483632,
                    240,
                    40,
                    2068,
                    });

                    Deck2Scale = new Pointer(new List<int>()
                    {
                    71483632,
                    248,
                    40,
                    2068,
                    });

                    // The four decks step the second entry by 8 (0, 8, 16, 24), while 496 and 16
                    // stay fixed for all four.
                    Deck1Playing = new Pointer(new List<int>()
                    {
                    71613848,
                    0,
                    496,
                    16,
                    });

                    Deck2Playing = new Pointer(new List<int>()
                    {
                    71613848,
                    8,
                    496,
                    16,
                    });

                    Deck3Playing = new Pointer(new List<int>()
                    {
                    71613848,
                    16,
                    496,
                    16,
                    });

                    Deck4Playing = new Pointer(new List<int>()
                    {
                    71613848,
                    24,
                    496,
                    16,
                    });
                    // Leaves the case with the four Anlz fields at their default values, which
                    // matches UseAnlzPath still being false.
                    break;

                case "6.8.5.0":
                    Deck1Bar = new Pointer(new List<int>()
                    {
                    71562800,
                    288,
                    7704,
                    });

                    Deck1Beat = new Pointer(new List<int>()
                    {
                    71562800,
                    288,
                    7708,
                    });

                    Deck2Bar = new Pointer(new List<int>()
                    {
                    71562800,
                    296,
                    7704,
                    });

                    Deck2Beat = new Pointer(new List<int>()
                    {
                    71562800,
                    296,
                    7708,
                    });

                    MasterDeckBPM = new Pointer(new List<int>()
                    {
                    71565888,
                    56,
                    248,
                    0,
                    344,
                    });

                    MasterDeckIndex = new Pointer(new List<int>()
                    {
                    71562800,
                    144,
                    412,
                    });

                    Deck1Song = new Pointer(new List<int>()
                    {
                    70416032,
                    424,
                    80,
                    968,
                    });

                    Deck2Song = new Pointer(new List<int>()
                    {
                    70416032,
                    424,
                    88,
                    968,
                    });

                    Deck1Level = new Pointer(new List<int>()
                    {
                    71516912,
                    64,
                    448,
                    40,
                    24,
                    224,
                    176,
                    });

                    Deck2Level = new Pointer(new List<int>()
                    {
                    71516912,
                    64,
                    448,
                    48,
                    24,
                    224,
                    176,
                    });

                    // This crossfader list has only two entries, unlike the four-entry lists in
                    // every other case.
                    CrossfaderLevel = new Pointer(new List<int>()
                    {
                    71433904,
                    376,
                    });

                    // Deck1Time and Deck2Time are assigned for the last time here; later cases
                    // fill only the Time44 pair.
                    Deck1Time = new Pointer(new List<int>()
                    {
                    71613944,
                    0,
                    568,
                    312,
                    });

                    Deck2Time = new Pointer(new List<int>()
                    {
                    71613944,
                    8,
                    568,
                    312,
                    });

                    Deck1Time44 = new Pointer(new List<int>()
                    {
                    71613944,
                    0,
                    496,
                    20,
                    });

                    Deck2Time44 = new Pointer(new List<int>()
                    {
                    71613944,
                    8,
                    496,
                    20,
                    });

                    Time44 = true;

                    Deck1BPM = new Pointer(new List<int>()
                    {
                    71562800,
                    16,
                    64,
                    0,
                    88,
                    632,
                    176,
                    });

                    Deck2BPM = new Pointer(new List<int>()
                    {
                    71562800,
                    24,
                    64,
                    0,
                    88,
                    632,
                    176,
                    });

                    Deck1Scale = new Pointer(new List<int>()
                    {
                    71483728,
                    240,
                    40,
                    2068,
                    });

                    Deck2Scale = new Pointer(new List<int>()
                    {
                    71483728,
                    248,
                    40,
                    2068,
                    });

                    Deck1Playing = new Pointer(new List<int>()
                    {
                    71613944,
                    0,
                    496,
                    16,
                    });

                    Deck2Playing = new Pointer(new List<int>()
                    {
                    71613944,
                    8,
                    496,
                    16,
                    });

                    Deck3Playing = new Pointer(new List<int>()
                    {
                    71613944,
                    16,
                    496,
                    16,
                    });

                    Deck4Playing = new Pointer(new List<int>()
                    {
                    71613944,
                    24,
                    496,
                    16,
                    });

                    // This is the first case to turn the flag on, and it is set just before the
                    // four Anlz pointers that it goes with.
                    UseAnlzPath = true;

                    // All four lists start at 71068432, and the last two entries, 936 and 0, are
                    // the same for every deck.
                    Deck1Anlz = new Pointer(new List<int>()
                    {
                    71068432,
                    8,
                    936,
                    0,
                    });

                    Deck2Anlz = new Pointer(new List<int>()
                    {
                    71068432,
                    16,
                    936,
                    0,
                    });

                    Deck3Anlz = new Pointer(new List<int>()
                    {
                    71068432,
                    24,
                    936,
                    0,
                    });

                    Deck4Anlz = new Pointer(new List<int>()
                    {
                    71068432,
                    32,
                    936,
                    0,
                    });
                    // BPMFloat stays false in this case, since nothing in this branch assigns it.
                    break;

                // Leaves Deck1Bar, Deck1Beat, Deck2Bar, Deck2Beat, MasterDeckBPM, MasterDeckIndex,
                // Deck1Time and Deck2Time at their defaults, and it is the first case to set
                // BPMFloat.
                case "6.8.6.0":
                    // From this case on, the song lists share a first entry and the second entry
                    // 8, and the deck is chosen by the third entry: 56 for deck 1 and 64 for deck
                    // 2.
                    Deck1Song = new Pointer(new List<int>()
                    {
                    71574888,
                    8,
                    56,
                    968,
                    });

                    Deck2Song = new Pointer(new List<int>()
                    {
                    71574888,
                    8,
                    64,
                    968,
                    });

                    Deck1Level = new Pointer(new List<int>()
                    {
                    71608016,
                    64,
                    448,
                    40,
                    24,
                    224,
                    176,
                    });

                    Deck2Level = new Pointer(new List<int>()
                    {
                    71608016,
                    64,
                    448,
                    48,
                    24,
                    224,
                    176,
                    });

                    CrossfaderLevel = new Pointer(new List<int>()
                    {
                    71348528,
                    96,
                    8,
                    712,
                    });

                    // The Time44 pair is present here even though the plain Time pair is not, and
                    // it keeps the 496 and 20 entries seen in 6.8.x.
                    Deck1Time44 = new Pointer(new List<int>()
                    {
                    71705048,
                    0,
                    496,
                    20,
                    });

                    Deck2Time44 = new Pointer(new List<int>()
                    {
                    71705048,
                    8,
                    496,
                    20,
                    });

                    Time44 = true;

                    // This is the first three-entry BPM list. It shares its first entry, 71653904,
                    // with the four playing lists of this case, and the deck 2 list changes only
                    // the second entry, 2008 to 2016.
                    Deck1BPM = new Pointer(new List<int>()
                    {
                    71653904,
                    2008,
                    396,
                    });

                    Deck2BPM = new Pointer(new List<int>()
                    {
                    71653904,
                    2016,
                    396,
                    });

                    // This is set in the same case that introduces the short BPM lists, and it
                    // stays set in every case after this one.
                    BPMFloat = true;

                    // The scale lists keep the 6.8.x layout here (240 or 248, then 40 and 2068),
                    // with only the first entry changed.
                    Deck1Scale = new Pointer(new List<int>()
                    {
                    71574832,
                    240,
                    40,
                    2068,
                    });

                    Deck2Scale = new Pointer(new List<int>()
                    {
                    71574832,
                    248,
                    40,
                    2068,
                    });

                    // The playing lists shrink to three entries here, with the second entry
                    // stepping 288, 296, 304, 312 across the four decks and 664 as the shared last
                    // entry.
                    Deck1Playing = new Pointer(new List<int>()
                    {
                    71653904,
                    288,
                    664,
                    });

                    Deck2Playing = new Pointer(new List<int>()
                    {
                    71653904,
                    296,
                    664,
                    });

                    Deck3Playing = new Pointer(new List<int>()
                    {
                    71653904,
                    304,
                    664,
                    });

                    Deck4Playing = new Pointer(new List<int>()
                    {
                    71653904,
                    312,
                    664,
                    });

                    // This is set together with the four Anlz pointers that follow.
                    UseAnlzPath = true;

                    Deck1Anlz = new Pointer(new List<int>()
                    {
                    71159472,
                    8,
                    936,
                    0,
                    });

                    Deck2Anlz = new Pointer(new List<int>()
                    {
                    71159472,
                    16,
                    936,
                    0,
                    });

                    Deck3Anlz = new Pointer(new List<int>()
                    {
                    71159472,
                    24,
                    936,
                    0,
                    });

                    Deck4Anlz = new Pointer(new List<int>()
                    {
                    71159472,
                    32,
                    936,
                    0,
                    });
                    break;

                case "7.1.5.0":
                    MasterDeckIndex = new Pointer(new List<int>()
                    {
                    71562704,
                    624,
                    412,
                    });

                    Deck1Song = new Pointer(new List<int>()
                    {
                    93429888,
                    8,
                    56,
                    1408,
                    });

                    Deck2Song = new Pointer(new List<int>()
                    {
                    93429888,
                    8,
                    64,
                    1408,
                    });

                    // Keeps the seven-entry shape, but the second, third, sixth and seventh
                    // entries change (144, 432, 560, 160); the deck split stays at 40 against 48.
                    Deck1Level = new Pointer(new List<int>()
                    {
                    92222504,
                    144,
                    432,
                    40,
                    24,
                    560,
                    160,
                    });

                    Deck2Level = new Pointer(new List<int>()
                    {
                    92222504,
                    144,
                    432,
                    48,
                    24,
                    560,
                    160,
                    });

                    CrossfaderLevel = new Pointer(new List<int>()
                    {
                    92140624,
                    96,
                    8,
                    712,
                    });

                    Deck1Time44 = new Pointer(new List<int>()
                    {
                    90177640,
                    0,
                    616,
                    20,
                    });

                    Deck2Time44 = new Pointer(new List<int>()
                    {
                    90177640,
                    8,
                    616,
                    20,
                    });

                    Time44 = true;

                    // This BPM list has five entries, and the decks differ in the second entry,
                    // 136 against 144.
                    Deck1BPM = new Pointer(new List<int>()
                    {
                    92134232,
                    136,
                    16,
                    48,
                    412,
                    });

                    Deck2BPM = new Pointer(new List<int>()
                    {
                    92134232,
                    144,
                    16,
                    48,
                    412,
                    });

                    BPMFloat = true;

                    // From here on, the scale lists share the second entry 8 and split the decks
                    // on the third, 80 against 88, and they end in 112.
                    Deck1Scale = new Pointer(new List<int>()
                    {
                    91758528,
                    8,
                    80,
                    112,
                    });

                    Deck2Scale = new Pointer(new List<int>()
                    {
                    91758528,
                    8,
                    88,
                    112,
                    });

                    Deck1Playing = new Pointer(new List<int>()
                    {
                    90177640,
                    0,
                    616,
                    16,
                    });

                    Deck2Playing = new Pointer(new List<int>()
                    {
                    90177640,
                    8,
                    616,
                    16,
                    });

                    Deck3Playing = new Pointer(new List<int>()
                    {
                    90177640,
                    16,
                    616,
                    16,
                    });

                    Deck4Playing = new Pointer(new List<int>()
                    {
                    90177640,
                    24,
                    616,
                    16,
                    });

                    UseAnlzPath = true;

                    // From this case on, the third Anlz entry is 1008 instead of 936, while the
                    // second entries 8 to 32 and the final 0 stay the same.
                    Deck1Anlz = new Pointer(new List<int>()
                    {
                    91347768,
                    8,
                    1008,
                    0,
                    });

                    Deck2Anlz = new Pointer(new List<int>()
                    {
                    91347768,
                    16,
                    1008,
                    0,
                    });

                    Deck3Anlz = new Pointer(new List<int>()
                    {
                    91347768,
                    24,
                    1008,
                    0,
                    });

                    Deck4Anlz = new Pointer(new List<int>()
                    {
                    91347768,
                    32,
                    1008,
                    0,
                    });
                    break;

                case "7.2.4.0":
                    Deck1Song = new Pointer(new List<int>()
                    {
                    96445072,
                    8,
                    56,
                    1408,
                    });

                    Deck2Song = new Pointer(new List<int>()
                    {
                    96445072,
                    8,
                    64,
                    1408,
                    });

                    Deck1Level = new Pointer(new List<int>()
                    {
                    96407768,
                    144,
                    432,
                    40,
                    24,
                    560,
                    160,
                    });

                    Deck2Level = new Pointer(new List<int>()
                    {
                    96407768,
                    144,
                    432,
                    48,
                    24,
                    560,
                    160,
                    });

                    CrossfaderLevel = new Pointer(new List<int>()
                    {
                    95123344,
                    96,
                    8,
                    712,
                    });

                    // Time44, BPM and the playing lists all share the first three entries per
                    // deck, 93080808, then 0 or 8, then 688, and differ only in their last entry:
                    // 304, 416 or 352.
                    Deck1Time44 = new Pointer(new List<int>()
                    {
                    93080808,
                    0,
                    688,
                    304,
                    });

                    Deck2Time44 = new Pointer(new List<int>()
                    {
                    93080808,
                    8,
                    688,
                    304,
                    });

                    Time44 = true;

                    // This four-entry BPM list follows the same prefix as Time44 and ends in 416.
                    Deck1BPM = new Pointer(new List<int>()
                    {
                    93080808,
                    0,
                    688,
                    416,
                    });

                    Deck2BPM = new Pointer(new List<int>()
                    {
                    93080808,
                    8,
                    688,
                    416,
                    });

                    // Flag is set true, so the four-entry BPM lists above are stored together with
                    // BPMFloat set.
                    BPMFloat = true;

                    Deck1Scale = new Pointer(new List<int>()
                    {
                    94737120,
                    8,
                    80,
                    112,
                    });

                    Deck2Scale = new Pointer(new List<int>()
                    {
                    94737120,
                    8,
                    88,
                    112,
                    });

                    // The decks step the second entry by 8 (0, 8, 16, 24), and the last entry,
                    // 352, places these lists beside the Time44 and BPM lists that share the same
                    // prefix.
                    Deck1Playing = new Pointer(new List<int>()
                    {
                    93080808,
                    0,
                    688,
                    352,
                    });

                    Deck2Playing = new Pointer(new List<int>()
                    {
                    93080808,
                    8,
                    688,
                    352,
                    });

                    Deck3Playing = new Pointer(new List<int>()
                    {
                    93080808,
                    16,
                    688,
                    352,
                    });

                    Deck4Playing = new Pointer(new List<int>()
                    {
                    93080808,
                    24,
                    688,
                    352,
                    });

                    UseAnlzPath = true;

                    Deck1Anlz = new Pointer(new List<int>()
                    {
                    94306776,
                    8,
                    1008,
                    0,
                    });

                    Deck2Anlz = new Pointer(new List<int>()
                    {
                    94306776,
                    16,
                    1008,
                    0,
                    });

                    Deck3Anlz = new Pointer(new List<int>()
                    {
                    94306776,
                    24,
                    1008,
                    0,
                    });

                    Deck4Anlz = new Pointer(new List<int>()
                    {
                    94306776,
                    32,
                    1008,
                    0,
                    });
                    break;

                // The only 7.2.x case that assigns MasterDeckIndex, here as a four-entry list.
                case "7.2.5.0":
                    // Its first entry differs from the first entries of every other list in this
                    // case.
                    MasterDeckIndex = new Pointer(new List<int>()
                    {
                    94322568,
                    32,
                    632,
                    292,
                    });

                    // These are the only three-entry song lists. Deck 2 differs in the second
                    // entry, 16 against 8, and the lists lack the trailing 1408 that the other 7.x
                    // cases use.
                    Deck1Song = new Pointer(new List<int>()
                    {
                    95188824,
                    8,
                    56,
                    });

                    Deck2Song = new Pointer(new List<int>()
                    {
                    95188824,
                    16,
                    56,
                    });

                    Deck1Level = new Pointer(new List<int>()
                    {
                    95436456,
                    144,
                    432,
                    40,
                    24,
                    560,
                    160,
                    });

                    Deck2Level = new Pointer(new List<int>()
                    {
                    95436456,
                    144,
                    432,
                    48,
                    24,
                    560,
                    160,
                    });

                    CrossfaderLevel = new Pointer(new List<int>()
                    {
                    95354112,
                    96,
                    8,
                    712,
                    });

                    Deck1Time44 = new Pointer(new List<int>()
                    {
                    93302024,
                    0,
                    688,
                    304,
                    });

                    Deck2Time44 = new Pointer(new List<int>()
                    {
                    93302024,
                    8,
                    688,
                    304,
                    });

                    Time44 = true;

                    Deck1BPM = new Pointer(new List<int>()
                    {
                    93302024,
                    0,
                    688,
                    416,
                    });

                    Deck2BPM = new Pointer(new List<int>()
                    {
                    93302024,
                    8,
                    688,
                    416,
                    });

                    BPMFloat = true;

                    Deck1Scale = new Pointer(new List<int>()
                    {
                    94967888,
                    8,
                    80,
                    112,
                    });

                    Deck2Scale = new Pointer(new List<int>()
                    {
                    94967888,
                    8,
                    88,
                    112,
                    });

                    Deck1Playing = new Pointer(new List<int>()
                    {
                    93302024,
                    0,
                    688,
                    352,
                    });

                    Deck2Playing = new Pointer(new List<int>()
                    {
                    93302024,
                    8,
                    688,
                    352,
                    });

                    Deck3Playing = new Pointer(new List<int>()
                    {
                    93302024,
                    16,
                    688,
                    352,
                    });

                    Deck4Playing = new Pointer(new List<int>()
                    {
                    93302024,
                    24,
                    688,
                    352,
                    });

                    UseAnlzPath = true;

                    Deck1Anlz = new Pointer(new List<int>()
                    {
                    94537544,
                    8,
                    1008,
                    0,
                    });

                    Deck2Anlz = new Pointer(new List<int>()
                    {
                    94537544,
                    16,
                    1008,
                    0,
                    });

                    Deck3Anlz = new Pointer(new List<int>()
                    {
                    94537544,
                    24,
                    1008,
                    0,
                    });

                    Deck4Anlz = new Pointer(new List<int>()
                    {
                    94537544,
                    32,
                    1008,
                    0,
                    });
                    break;

                case "7.2.6.0":
                    Deck1Song = new Pointer(new List<int>()
                    {
                    96674624,
                    8,
                    56,
                    1408,
                    });

                    Deck2Song = new Pointer(new List<int>()
                    {
                    96674624,
                    8,
                    64,
                    1408,
                    });

                    Deck1Level = new Pointer(new List<int>()
                    {
                    95432360,
                    144,
                    432,
                    40,
                    24,
                    560,
                    160,
                    });

                    Deck2Level = new Pointer(new List<int>()
                    {
                    95432360,
                    144,
                    432,
                    48,
                    24,
                    560,
                    160,
                    });

                    CrossfaderLevel = new Pointer(new List<int>()
                    {
                    95350016,
                    96,
                    8,
                    712,
                    });

                    // The last two entries are 616 and 20, where the previous two cases used 688
                    // and 304.
                    Deck1Time44 = new Pointer(new List<int>()
                    {
                    93297928,
                    0,
                    616,
                    20,
                    });

                    Deck2Time44 = new Pointer(new List<int>()
                    {
                    93297928,
                    8,
                    616,
                    20,
                    });

                    Time44 = true;

                    // The first two entries match Time44, but from the third entry on the list
                    // follows the 688/416 layout of 7.2.4.0.
                    Deck1BPM = new Pointer(new List<int>()
                    {
                    93297928,
                    0,
                    688,
                    416,
                    });

                    Deck2BPM = new Pointer(new List<int>()
                    {
                    93297928,
                    8,
                    688,
                    416,
                    });

                    BPMFloat = true;

                    Deck1Scale = new Pointer(new List<int>()
                    {
                    94963792,
                    8,
                    80,
                    112,
                    });

                    Deck2Scale = new Pointer(new List<int>()
                    {
                    94963792,
                    8,
                    88,
                    112,
                    });

                    // Uses the same first entry, second entry 8 and third entries 80 and 88 as the
                    // scale lists, extended with 96 and 104 for decks 3 and 4, and ends in 324
                    // instead of 112.
                    Deck1Playing = new Pointer(new List<int>()
                    {
                    94963792,
                    8,
                    80,
                    324,
                    });

                    Deck2Playing = new Pointer(new List<int>()
                    {
                    94963792,
                    8,
                    88,
                    324,
                    });

                    Deck3Playing = new Pointer(new List<int>()
                    {
                    94963792,
                    8,
                    96,
                    324,
                    });

                    Deck4Playing = new Pointer(new List<int>()
                    {
                    94963792,
                    8,
                    104,
                    324,
                    });

                    UseAnlzPath = true;

                    Deck1Anlz = new Pointer(new List<int>()
                    {
                    94533448,
                    8,
                    1008,
                    0,
                    });

                    Deck2Anlz = new Pointer(new List<int>()
                    {
                    94533448,
                    16,
                    1008,
                    0,
                    });

                    Deck3Anlz = new Pointer(new List<int>()
                    {
                    94533448,
                    24,
                    1008,
                    0,
                    });

                    Deck4Anlz = new Pointer(new List<int>()
                    {
                    94533448,
                    32,
                    1008,
                    0,
                    });
                    break;

                case "7.2.7.0":
                    Deck1Song = new Pointer(new List<int>()
                    {
                    96879160,
                    8,
                    56,
                    1408,
                    });

                    Deck2Song = new Pointer(new List<int>()
                    {
                    96879160,
                    8,
                    64,
                    1408,
                    });

                    Deck1Level = new Pointer(new List<int>()
                    {
                    95635688,
                    144,
                    432,
                    40,
                    24,
                    560,
                    160,
                    });

                    Deck2Level = new Pointer(new List<int>()
                    {
                    95635688,
                    144,
                    432,
                    48,
                    24,
                    560,
                    160,
                    });

                    CrossfaderLevel = new Pointer(new List<int>()
                    {
                    95553200,
                    96,
                    8,
                    712,
                    });

                    Deck1Time44 = new Pointer(new List<int>()
                    {
                    93486344,
                    0,
                    616,
                    20,
                    });

                    Deck2Time44 = new Pointer(new List<int>()
                    {
                    93486344,
                    8,
                    616,
                    20,
                    });

                    Time44 = true;

                    Deck1BPM = new Pointer(new List<int>()
                    {
                    93486344,
                    0,
                    688,
                    416,
                    });

                    Deck2BPM = new Pointer(new List<int>()
                    {
                    93486344,
                    8,
                    688,
                    416,
                    });

                    BPMFloat = true;

                    Deck1Scale = new Pointer(new List<int>()
                    {
                    95164912,
                    8,
                    80,
                    112,
                    });

                    Deck2Scale = new Pointer(new List<int>()
                    {
                    95164912,
                    8,
                    88,
                    112,
                    });

                    Deck1Playing = new Pointer(new List<int>()
                    {
                    95164912,
                    8,
                    80,
                    324,
                    });

                    Deck2Playing = new Pointer(new List<int>()
                    {
                    95164912,
                    8,
                    88,
                    324,
                    });

                    Deck3Playing = new Pointer(new List<int>()
                    {
                    95164912,
                    8,
                    96,
                    324,
                    });

                    Deck4Playing = new Pointer(new List<int>()
                    {
                    95164912,
                    8,
                    104,
                    324,
                    });

                    UseAnlzPath = true;

                    Deck1Anlz = new Pointer(new List<int>()
                    {
                    94729448,
                    8,
                    1008,
                    0,
                    });

                    Deck2Anlz = new Pointer(new List<int>()
                    {
                    94729448,
                    16,
                    1008,
                    0,
                    });

                    Deck3Anlz = new Pointer(new List<int>()
                    {
                    94729448,
                    24,
                    1008,
                    0,
                    });

                    Deck4Anlz = new Pointer(new List<int>()
                    {
                    94729448,
                    32,
                    1008,
                    0,
                    });
                    break;

                case "7.2.8.0":
                    Deck1Song = new Pointer(new List<int>()
                    {
                    97646192,
                    8,
                    56,
                    1408,
                    });

                    Deck2Song = new Pointer(new List<int>()
                    {
                    97646192,
                    8,
                    64,
                    1408,
                    });

                    Deck1Level = new Pointer(new List<int>()
                    {
                    96383616,
                    144,
                    432,
                    40,
                    24,
                    560,
                    160,
                    });

                    Deck2Level = new Pointer(new List<int>()
                    {
                    96383616,
                    144,
                    432,
                    48,
                    24,
                    560,
                    160,
                    });

                    CrossfaderLevel = new Pointer(new List<int>()
                    {
                    96300016,
                    96,
                    8,
                    712,
                    });

                    Deck1Time44 = new Pointer(new List<int>()
                    {
                    94191032,
                    0,
                    616,
                    20,
                    });

                    Deck2Time44 = new Pointer(new List<int>()
                    {
                    94191032,
                    8,
                    616,
                    20,
                    });

                    Time44 = true;

                    // Starts from the same first entry as Time44, 94191032, and ends in 688/416,
                    // like the BPM lists of the other late 7.2.x cases.
                    Deck1BPM = new Pointer(new List<int>()
                    {
                    94191032,
                    0,
                    688,
                    416,
                    });

                    Deck2BPM = new Pointer(new List<int>()
                    {
                    94191032,
                    8,
                    688,
                    416,
                    });

                    BPMFloat = true;

                    Deck1Scale = new Pointer(new List<int>()
                    {
                    95902776,
                    8,
                    80,
                    112,
                    });

                    Deck2Scale = new Pointer(new List<int>()
                    {
                    95902776,
                    8,
                    88,
                    112,
                    });

                    // Starts from 95902776, the scale lists' first entry, and uses the third
                    // entries 80 to 104 across the four decks.
                    Deck1Playing = new Pointer(new List<int>()
                    {
                    95902776,
                    8,
                    80,
                    324,
                    });

                    Deck2Playing = new Pointer(new List<int>()
                    {
                    95902776,
                    8,
                    88,
                    324,
                    });

                    Deck3Playing = new Pointer(new List<int>()
                    {
                    95902776,
                    8,
                    96,
                    324,
                    });

                    Deck4Playing = new Pointer(new List<int>()
                    {
                    95902776,
                    8,
                    104,
                    324,
                    });

                    UseAnlzPath = true;

                    // Four lists share 95458536 and step the second entry from 8 to 32, ending
                    // with 1008 and 0.
                    Deck1Anlz = new Pointer(new List<int>()
                    {
                    95458536,
                    8,
                    1008,
                    0,
                    });

                    Deck2Anlz = new Pointer(new List<int>()
                    {
                    95458536,
                    16,
                    1008,
                    0,
                    });

                    Deck3Anlz = new Pointer(new List<int>()
                    {
                    95458536,
                    24,
                    1008,
                    0,
                    });

                    Deck4Anlz = new Pointer(new List<int>()
                    {
                    95458536,
                    32,
                    1008,
                    0,
                    });
                    break;

                // Any string not listed above ends here, and that includes null, empty and
                // near-miss spellings of a listed version.
                default:
                    // Throws the base Exception type, so a caller can only catch it as Exception
                    // or tell it apart by its message; the constructor does not complete and no
                    // instance is returned.
                    throw new Exception("Rekordbox version not supported.");
            }
        }
    }
}
