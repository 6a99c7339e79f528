using System.Buffers.Binary;
using System.Text;

namespace Rb.Shared.Database;

/// <summary>
/// A song from a Rekordbox library, with the beat grid of its analysis file where there is one.
/// </summary>
public class RbSong
{
    public string? Title { get; }
    public string? ArtistName { get; }

    /// <summary>
    /// The audio file's full path.
    /// </summary>
    public string? Filename { get; }

    /// <summary>
    /// The analysis .DAT file's full path.
    /// </summary>
    public string? AnalysisPath { get; }

    /// <summary>
    /// Null where the analysis file is missing.
    /// </summary>
    public RbAnalysis? Analysis { get; }

    public RbSong(string? title, string? artistName, string? filename, string? analysisPath)
    {
        Title = title;
        ArtistName = artistName;
        Filename = filename;
        AnalysisPath = analysisPath;
        if (File.Exists(analysisPath))
            Analysis = new RbAnalysis(File.ReadAllBytes(analysisPath));
    }
}

/// <summary>
/// An analysis file: a header, then sections that each start with a four-letter tag, the
/// section's header length and its total length, all big-endian.
/// </summary>
public class RbAnalysis
{
    /// <summary>
    /// Null where the file has no beat grid.
    /// </summary>
    public RbBeatGrid? BeatGrid { get; }

    public RbAnalysis(byte[] data)
    {
        var offset = (int)BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(4));
        while (offset + 12 <= data.Length)
        {
            var tag = Encoding.ASCII.GetString(data, offset, 4);
            var headerLength = (int)BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(offset + 4));
            var totalLength = (int)BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(offset + 8));
            // The beat grid holds 8-byte entries: beat number (u16), tempo × 100 (u16) and time
            // in ms (u32).
            if (tag == "PQTZ" && totalLength >= headerLength + 8)
            {
                BeatGrid = new RbBeatGrid((int)BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(offset + headerLength + 4)));
                return;
            }
            if (totalLength <= 0)
                return;
            offset += totalLength;
        }
    }
}

public class RbBeatGrid
{
    /// <summary>
    /// Time of the first beat, in ms.
    /// </summary>
    public int FirstBeat { get; }

    public RbBeatGrid(int firstBeat)
    {
        FirstBeat = firstBeat;
    }
}
