using Common.Config.Attributes;

namespace Common.Config.TestSettings.Common
{
  /// <summary>
  ///   The settings of the speech material, to keep in memory the last used SpeechMaterial or Playlist
  /// </summary>
  public class SpeechMaterialSettings : Settings
  {
    /// <summary>
    /// Both names may be null until a material or playlist is first used.
    /// </summary>
    private string m_lastSpeechMaterialName;
    private string m_lastPlaylistName;

    public string LastSpeechMaterialName
    {
      get
      {
        return m_lastSpeechMaterialName;
      }

      set
      {
        SetProperty(value, ref m_lastSpeechMaterialName);
      }
    }

    public string LastPlaylistName
    {
      get
      {
        return m_lastPlaylistName;
      }

      set
      {
        SetProperty(value, ref m_lastPlaylistName);
      }
    }
  }
}
