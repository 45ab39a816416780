using System.ComponentModel;
namespace Common.Interfaces.Symbol;

/// <summary>
/// Defines a symbol manager settings interface.
/// </summary>
public interface ISymbolManagerSettings: INotifyPropertyChanged {

	/// <summary>
	/// Gets or sets specification of which symbol set the audiogram should use.
	/// </summary>
	string SymbolSet { get; set; }

	/// <summary>
	/// Gets or sets the BC-symbol line type.
	/// </summary>
	BcSymbolLineTypes BcSymbolLineType { get; set; }
}
