/*
 * Loads a playlist from an .m3u file, a JSON .pl file or a single audio file, and exposes its
 * tracks and playback settings. For .m3u, the tracks are read first, then an Identity.ini beside
 * the file supplies the id, name, calibration track, flags, type and gains. For .pl, the JSON
 * fills the object and track indexes are renumbered by position. Any other path becomes a
 * one-track playlist. Save writes the state back as JSON next to the source, and GetProperty reads
 * further Identity.ini keys on demand.
 */
using Common.Interfaces.Playlists;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Common.Playlists
{
    public class Playlist : IPlaylist
    {
        /// <summary>
        /// Settings file expected in the playlist's folder; GetProperty reads it too.
        /// </summary>
        const string s_identityFile = "Identity.ini";
        readonly List<IAudioTrack> m_audioTracks = new List<IAudioTrack>();
        string m_id;
        string m_name;
        /// <summary>
        /// Cache for GetProperty, created on first use.
        /// </summary>
        Dictionary<string, string> m_properties;
        /// <summary>
        /// Per-ear gains in dB, with left at 0 and right at 1. ParseIdentity fills them, and
        /// LeftAudGain and RightAudGain expose them.
        /// </summary>
        readonly double[] m_audGain = new double[2];

        public Playlist(string filePath, PlaylistType playlistType = PlaylistType.Undefined)
        {
            FilePath = filePath;
            PlaylistType = playlistType;

            if (Path.GetExtension(filePath) == ".m3u")
            {
                // Identity.ini is read only when the M3U was read without an exception. It comes
                // after the tracks because its Calibration key is matched against their file
                // names.
                if (ParseM3U(filePath))
                {
                    ParseIdentity(Path.Combine(Path.GetDirectoryName(filePath), s_identityFile));
                }
            }
            else if (Path.GetExtension(filePath).ToLower() == ".pl")
            {
                // The converter maps IAudioTrack entries to AudioTrack, which is why the loop can
                // cast them. Each Index is then set to the track's position in the list, starting
                // at 0.
                JsonTools.Load(this, filePath, JsonTools.Flags.None, new JsonGenericTypeConverter<IAudioTrack, AudioTrack>());
                for (int i = 0; i < m_audioTracks.Count; ++i) ((AudioTrack)m_audioTracks[i]).Index = i;
            }
            else
            {
                // A plain audio file becomes a single track named after the file, with the file
                // name relative to its own folder.
                m_audioTracks.Add(new AudioTrack(Path.GetFileNameWithoutExtension(filePath), Path.GetFileName(filePath)));
                PlaylistType = playlistType == PlaylistType.Undefined ? PlaylistType : playlistType;
            }

            // Runs after every load: names starting ICRA/ISTS give RemSignal and AUDiTEC/QuickSIN
            // SpeechMaterial, whatever the constructor argument, Identity.ini or JSON gave; any
            // other name keeps the type it was given, or SpeechMaterial when none was.
            FixKnownTypes();

            // Applies to .m3u files whose Identity.ini gave no name and to single files. A .pl
            // file keeps its stored name if it had one.
            if (string.IsNullOrEmpty(m_name))
            {
                m_name = Path.GetFileNameWithoutExtension(filePath);
            }
        }

        /// <summary>
        /// Parche para corregir algunas cosas de versiones anteriores
        /// </summary>
        private void FixKnownTypes()
        {
            // Prefixes are matched case-insensitively at the start of the trimmed file name. For
            // example, "ists_female" gives RemSignal and "QuickSIN list 3" gives SpeechMaterial.
            string name = Path.GetFileNameWithoutExtension(FilePath).Trim();

            if (name.IndexOf("ICRA", StringComparison.OrdinalIgnoreCase) == 0
                || name.IndexOf("ISTS", StringComparison.OrdinalIgnoreCase) == 0)
            {
                PlaylistType = PlaylistType.RemSignal;
                return;
            }

            if (name.IndexOf("AUDiTEC", StringComparison.OrdinalIgnoreCase) == 0
                || name.IndexOf("QuickSIN", StringComparison.OrdinalIgnoreCase) == 0)
            {
                PlaylistType = PlaylistType.SpeechMaterial;
                return;
            }

            if (PlaylistType == PlaylistType.Undefined)
                PlaylistType = PlaylistType.SpeechMaterial;
        }

        private bool ParseM3U(string path)
        {
            try
            {
                using (var reader = FileHelper.OpenText(path))
                {
                    // Text from the last #EXTINF line. It names the next file line and is then
                    // cleared, so a file line without one falls back to its file name.
                    string description = null;
                    // Counts only file lines, so comments and directives leave no gaps in the
                    // indexes.
                    int index = 0;

                    string fileName = reader.ReadLine();
                    while (fileName != null)
                    {
                        fileName = fileName.Trim();

                        if (string.IsNullOrEmpty(fileName) || fileName.StartsWith(";"))
                        {
                            fileName = reader.ReadLine();
                            continue;
                        }

                        if (fileName.StartsWith("#"))
                        {
                            if (fileName.StartsWith("#EXTINF", StringComparison.OrdinalIgnoreCase))
                            {
                                // Only the text after the first comma is kept: "#EXTINF:5,List 1,
                                // part A" gives "List 1, part A". Other "#" lines are skipped.
                                var split = fileName.Split(new char[] { ',' }, 2);
                                if (split.Length > 1)
                                {
                                    description = split[1].Trim();
                                }
                            }

                            fileName = reader.ReadLine();
                            continue;
                        }

                        AudioTracks.Add(new AudioTrack(description, fileName, index++));
                        description = null;
                        fileName = reader.ReadLine();
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any read error is logged and reported as false, so the constructor skips
                // Identity.ini. Tracks added before the error stay in the list.
                ErrorLogger.Log("PlayList_" + Path.GetFileName(path), ex.ToString());
            }
            return false;
        }

        private bool ParseIdentity(string path)
        {
            string s;
            if (!File.Exists(path)) return false;

            var iniSection = new IniSection(path, "Identity");
            Id = iniSection.ReadString("Id");
            Name = iniSection.ReadString("Name");
            s = iniSection.ReadString("Version");
            if (!string.IsNullOrEmpty(s))
            {
                int.TryParse(s, out int version);
            }

            s = iniSection.ReadString("Calibration");
            if (!string.IsNullOrEmpty(s))
            {
                // The file name is compared case-insensitively. When no track matches, IndexOf of
                // the null result gives -1, not null.
                var track = AudioTracks.FirstOrDefault(n => s.Equals(n.FileName, StringComparison.OrdinalIgnoreCase));
                CalibrationTrackIndex = AudioTracks.IndexOf(track);
            }
            else CalibrationTrackIndex = null;

            // The flags stay null unless the key is present, so an absent key differs from an
            // explicit false.
            if (iniSection.KeyExists("AutoStop"))
            {
                AutoStop = iniSection.ReadBool("AutoStop", false);
            }
            if (iniSection.KeyExists("AutoRepeat"))
            {
                AutoRepeat = iniSection.ReadBool("AutoRepeat", false);
            }
            s = iniSection.ReadString("Type");
            // The Type key is case-insensitive and applies only when the constructor got no type.
            if (PlaylistType == PlaylistType.Undefined && !string.IsNullOrEmpty(s) && Enum.TryParse(s, true, out PlaylistType outValue))
            {
                PlaylistType = outValue;
            }

            s = iniSection.ReadString("Gain");
            if (!string.IsNullOrEmpty(s))
            {
                // Parsed with the invariant culture, so "1.5" reads the same on any system locale.
                // Text that is not a number throws out of the constructor.
                Gain = double.Parse(s, CultureInfo.InvariantCulture);
            }
            s = iniSection.ReadString("CalGain");
            if (!string.IsNullOrEmpty(s))
            {
                CalibrationGain = double.Parse(s, CultureInfo.InvariantCulture);
            }
            // Gain and CalGain in the Properties section override the Identity values because they
            // are read later. The AudGain helper below reads this section too, since it uses the
            // reassigned variable.
            iniSection = new IniSection(path, "Properties");
            s = iniSection.ReadString("Gain");
            if (!string.IsNullOrEmpty(s))
            {
                Gain = double.Parse(s, CultureInfo.InvariantCulture);
            }
            s = iniSection.ReadString("CalGain");
            if (!string.IsNullOrEmpty(s))
            {
                CalibrationGain = double.Parse(s, CultureInfo.InvariantCulture);
            }

            // AudCalibration holds dB values and wins. Only when it is absent is AudGain read, as
            // a linear factor.
            if (!AudGain("AudCalibration", true))
            {
                AudGain("AudGain", false, 1);
            }

            bool AudGain(string field, bool isDb, double offset = 0)
            {
                // Values are comma-separated. One value is used for both ears, two give left and
                // right, and any further values are ignored.
                var vals = iniSection.ReadString(field)?.Split(new char[] { ',' });

                // A missing key clears both gains and returns false, so the caller can try the
                // next field.
                if (vals == null || vals.Length == 0)
                {
                    m_audGain[0] = m_audGain[1] = 0;
                    return false;
                }

                // Converts one entry. dB values are used as they are; linear values become
                // 20*log10 of the value, with 0 treated as 1, and then get the offset. For
                // example, AudGain "2" gives 6.02 + 1 = 7.02 dB and "0" gives 1 dB. A blank entry
                // gives 0 without the offset.
                double _(string gainS)
                {
                    if (!string.IsNullOrEmpty(gainS.Trim()))
                    {
                        var gain = double.Parse(gainS, CultureInfo.InvariantCulture);
                        if (!isDb)
                        {
                            if (gain == 0) gain = 1;
                            gain = 20 * Math.Log10(gain);
                        }
                        return gain + offset;
                    }
                    return 0;
                }

                if (vals.Length > 1)
                {
                    m_audGain[0] = _(vals[0]);
                    m_audGain[1] = _(vals[1]);
                }
                else if (vals.Length != 0) m_audGain[0] = m_audGain[1] = _(vals[0]);
                return true;
            }
            return true;
        }

        [JsonProperty("AudioFiles")]
        public IList<IAudioTrack> AudioTracks => m_audioTracks;

        public string Id
        {
            // Falls back to Name when no id was set, so Equals and ToString still have a value.
            get => m_id ?? Name;
            set => m_id = value;
        }

        public string Name
        {
            get => m_name;
            set => m_name = value;
        }

        public string FilePath { get; set; }

        [JsonIgnore]
        public string FolderPath => Path.GetDirectoryName(FilePath);

        [JsonIgnore]
        public string FileName => Path.GetFileName(FilePath);

        public bool? AutoRepeat { get; set; }
        public bool? AutoStop { get; set; }
        public int? CalibrationTrackIndex { get; set; }
        public PlaylistType PlaylistType { get; set; }
        public double Gain { get; set; }
        public double? CalibrationGain { get; set; }
        public double LeftAudGain
        {
            get => m_audGain[0];
            set => m_audGain[0] = value;
        }
        public double RightAudGain
        {
            get => m_audGain[1];
            set => m_audGain[1] = value;
        }

        /// <summary>
        /// Paths completos
        /// </summary>
        [JsonIgnore]
        public IList<string> AudioTrackFiles
        {
            get
            {
                // Returns null, not an empty list, when there are no tracks.
                if (m_audioTracks == null || m_audioTracks.Count == 0) return null;

                var list = new List<string>();
                foreach (var track in AudioTracks)
                {
                    try
                    {
                        // Track file names are relative to the playlist's folder; Path.Combine
                        // returns an absolute file name unchanged.
                        string path = Path.Combine(Path.GetDirectoryName(FilePath), track.FileName);
                        list.Add(path);
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger.LogWithTime("Error", $"{ex.Message}\n{FilePath}\n{track.FileName}");
                        // Path errors are logged, then rethrown as an ArgumentException that
                        // carries both paths and keeps the original as the inner exception.
                        throw new ArgumentException($"{ex.Message}\n\n{FilePath}\n\n{track.FileName}", ex);
                    }
                }

                return list;
            }
        }

        public string GetProperty(string key)
        {
            // Each key is looked up in Identity.ini once. The result is cached for later calls,
            // including null when the file is missing.
            if (m_properties == null) m_properties = new Dictionary<string, string>();
            if (m_properties.TryGetValue(key, out string value)) return value;

            string path = Path.Combine(Path.GetDirectoryName(FilePath), s_identityFile);
            if (File.Exists(path))
            {
                value = (new IniSection(path, "Properties")).ReadString(key);
            }
            m_properties[key] = value;
            return value;
        }

        public void Save()
        {
            // Writes a .pl file with the same base name beside the source, so saving an .m3u
            // playlist creates a new file instead of replacing it. Enums are stored as their
            // names.
            string path = Path.Combine(Path.GetDirectoryName(FilePath), Path.GetFileNameWithoutExtension(FilePath) + ".pl");
            JsonTools.Save(this, path, JsonTools.Flags.None, new StringEnumConverter());
        }

        public override string ToString() => $"{Name}, {PlaylistType}, {Id}";

        public bool Equals(IPlaylist playlist)
        {
            // Two playlists are equal when both name and id match, ignoring case. Id falls back to
            // Name, so playlists without ids compare by name alone.
            return playlist != null &&
                    string.Equals(Name, playlist.Name, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(Id, playlist.Id, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj) => Equals(obj as IPlaylist);
        public override int GetHashCode() => (Name, Id).GetHashCode();
    }
}
