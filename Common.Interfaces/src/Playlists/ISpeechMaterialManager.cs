using System.Collections.Generic;
namespace Common.Interfaces.Playlists;

/// <summary>
/// Manager type for all speech materials.
/// </summary>
public interface ISpeechMaterialManager {
	/// <summary>
	/// Gets a list of all speech materials currently loaded in memory.
	/// </summary>
	IList<ISpeechMaterial> SpeechMaterials { get; }

	/// <summary>
	/// This function rereads the speech materials folder and all properties.
	/// </summary>
	void Refresh();
}
