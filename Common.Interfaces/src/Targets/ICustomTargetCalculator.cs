using System.Collections.Generic;
namespace Common.Interfaces.Targets;

/// <summary>
/// Instances of this interface defines a custom target calculator
/// </summary>
public interface ICustomTargetCalculator : ITargetCalculator {
	/// <summary>
	/// The delegate that can be used to callback a custom calculator.
	/// </summary>
	/// <param name="calculator">Target calculator instance</param>
	/// <param name="curveType">Curve type to calculate.</param>
	/// <param name="level">Stimuli leve to calculate for.</param>
	public delegate IList<FittingPoint>? CalculateDelegate(
		ICustomTargetCalculator calculator,
		FittingCurveType curveType,
		int level);

	/// <summary>
	/// A custom method to assign a delegate to the calculate method.
	/// </summary>
	CalculateDelegate Calculate { get; set; }
}
