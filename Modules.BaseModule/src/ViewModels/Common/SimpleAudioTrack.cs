/*
 * Gives minimal in-memory implementations of the track and playlist interfaces. SimplePlaylist
 * turns a list of strings into SimpleAudioTrack objects with increasing indexes. It always reports
 * the Calibration type and ignores assignments to the type and the track list. It returns null for
 * file-based values and does nothing on Save. Two playlists are equal when Name and Id match,
 * ignoring case.
 */
namespace Modules.BaseModule.ViewModels.Common;

using global::Common.Interfaces.Playlists;
using global::Common.SuiteTools;
using System;
using System.Collections.Generic;

public class SimpleAudioTrack : IAudioTrack
{
    public string Name { get; set; }
    public int? Index { get; set; }
    public string FileName { get; set; }
}

internal class SimplePlaylist : IPlaylist
{
    public SimplePlaylist(string id, string listName, IList<string> files = null)
    {
        // Name is looked up through SuiteProps.ResourceStringOrDefault, but a missing id falls
        // back to the raw listName. For example, (null, "X") gives Id "X" whatever Name resolves
        // to.
        if (id != null) Id = id;
        if (listName != null)
        {
            Name = SuiteProps.ResourceStringOrDefault(listName);
            if (id == null) Id = listName;
        }
        if (files != null) SetTracks(files);
    }
    public PlaylistType PlaylistType { get => PlaylistType.Calibration; set { } }
    public string Id { get; set; }
    public string Name { get; set; }
    private IList<IAudioTrack> m_audioTracks;
    /// <summary>
    /// The existing list is cleared and reused rather than replaced, so a caller holding
    /// AudioTracks sees the new tracks. Indexes restart at 0, and each string becomes a track Name
    /// with FileName left null. For example, ["a","b"] gives a at 0 and b at 1; tracks itself must
    /// not be null.
    /// </summary>
    public void SetTracks(IList<string> tracks)
    {
        if (m_audioTracks == null)
            m_audioTracks = new List<IAudioTrack>();
        else
            m_audioTracks.Clear();
        int i = 0;
        foreach (var track in tracks)
        {
            m_audioTracks.Add(new SimpleAudioTrack() { Name = track, Index = i++ });
        }
    }
    /// <summary>
    /// Returns null until SetTracks has run; the empty setter discards assignments.
    /// </summary>
    public IList<IAudioTrack> AudioTracks { get => m_audioTracks; set { } }
    public IList<string> AudioTrackFiles => null;
    public string FilePath => null;
    public int? CalibrationTrackIndex => null;
    public bool? AutoRepeat => null;
    public bool? AutoStop => null;
    public double Gain { get; set; } = 0;
    public double? CalibrationGain { get; set; } = null;
    public double LeftAudGain { get; set; } = 0;
    public double RightAudGain { get; set; } = 0;
    public string GetProperty(string key) => null;
    public void Save() { }

    #region IEquatable

    public bool Equals(IPlaylist playlist) => playlist != null &&
                                              string.Equals(Name, playlist.Name, StringComparison.OrdinalIgnoreCase) &&
                                              string.Equals(Id, playlist.Id, StringComparison.OrdinalIgnoreCase); 
    public override bool Equals(object obj) => Equals(obj as IPlaylist);
    public override int GetHashCode() => (Name, Id).GetHashCode();
    #endregion
}
