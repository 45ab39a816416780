using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Targets;

/// <summary>
/// Possible calculatable fitting curve types.
/// </summary>
public enum FittingCurveType {
	/// <summary>
	/// RPNP and ToneGen Test
	/// </summary>
	Undefined,

	/// <summary>
	/// IG (REIG)
	/// </summary>
	REIG,

	/// <summary>
	/// REAG Rear
	/// </summary>
	REAG,

	/// <summary>
	/// REAR SPL at Eq.
	/// </summary>
	REAREqSpl,

	/// <summary>
	/// REAR SPL
	/// </summary>
	REARSpl,

	/// <summary>
	/// Peak SPL
	/// </summary>
	PeakSpl,

	/// <summary>
	/// LTASS
	/// </summary>
	LtasSpl,

	/// <summary>
	/// RECP Rear
	/// </summary>
	PredictedRecd,

	/// <summary>
	/// REUG
	/// </summary>
	PredictedReug,

	/// <summary>
	/// Measured Input
	/// </summary>
	AcInSpl,

	/// <summary>
	/// Measured UCL
	/// </summary>
	UclInSpl,

	/// <summary>
	/// 2CC SPL
	/// </summary>
	CouplerSpl,

	/// <summary>
	/// 2CC Gain
	/// </summary>
	CouplerGain,

	/// <summary>
	/// O SPL
	/// </summary>
	CouplerOSPL90,

	/// <summary>
	/// Real ear to dial difference
	/// </summary>
	Redd,
	OriginalTargetFirstUnitMeasurement,
	OriginalTargetAllUnitMeasurement,
	DslTarget_HTL_50_80,
	DslTarget_LTASS_50_80,
	DslTarget_LTASS_45_65_75_95_OutputLimited,
	DslTarget_IIF_45_65_75_95_OutputLimited,
	DslTarget_HTL_45_65_75_95_OutputLimited,
	DslTarget_HTL_Fitting_Polar,
	AidedGainForClientFitting,
	SPECTRUM_NOISE,
	DslTarget_LTASS_60_95,
	DslTarget_LTASS_Loudspeaker,
	PrescriptivePressCorrectedAddedGain,
	DslTarget_LKO_MPO,
	Output,
	PrescriptivePressUCLInDb,
	JustNoticeableDifference,
	FREQ_RESPONSE,
	OriginalTargetMcl,
	OriginalTargetUcl,
	PrescriptivePressPredictedInSpl,
	PrecriptivePressInDb,
	InsertionGainInSpl,
	InsertionGainPredictedInSpl,
	GainDecibel,
	GainInDb,
	PrescriptivePressPredictedInDb,
	InputLevel40dBSpl,
	InputLevel50dBSpl,
	InputLevel65dBSpl,
	InputLevel80dBSpl,
	SpeechWeightLevelAdjust,
	FltSuccess,
	MinInputRequired,
	InputLevel50dBSplTga9,
	InputLevelLinear,
	PrescriptivePressUCLInSpl,
	PrescriptivePressUCLPlusInputLevelInSpl,
	GainFromInputConvertIIAdv,
	APD60,
	Conversational,
	FullOn,
	Loud,
	VeryLoud,
	Location,
	Power,
	Gain,
	Input
}

/// <summary>
/// External type instances should provide this interface.
/// An external target calculator can provide the calculator for both earsides. If Both is passed to the calculator
/// instance. Returned right values are suppose to reflect that.
/// Calculating Left and Right should be done independently.
/// </summary>
public interface IExternalTargetCalculator {
	/// <summary>
	/// Gets the name of the external target calculator instance.
	/// </summary>
	string Name { get; }

	/// <summary>
	/// Gets the fitting type that the target calculator instance handles.
	/// </summary>
	FittingPrescriptionType FittingType {
		// A calculator passed Both is expected to return right-side values that reflect both ears.
		// Left and Right requests are calculated independently of each other. Before choosing a
		// calculator for a test, callers check SupportedTests, and a curve type outside
		// SupportedCurveTypes should produce a null result rather than an empty list.
		get;
	}

	/// <summary>
	/// Defined the supported tests. The fitting module will test if any of these
	/// tests are allowed before
	/// selecting a calculator for that test.
	/// </summary>
	IList<TestId> SupportedTests { get; }

	/// <summary>
	/// Defines the supported curve types. The calculator should either return a FittingPoint list
	/// for one of them, or null if the curve is invalid.
	/// </summary>
	IList<FittingCurveType> SupportedCurveTypes { get; }

	/// <summary>
	/// Gets a target calculator based on an earside.
	/// </summary>
	/// <param name="earside">The target calculator earside, Both or Left or Right.</param>
	/// <returns>The target calculator.</returns>
	ITargetCalculator GetCalculator(Earside earside);
}
