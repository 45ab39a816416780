namespace Common.Interfaces.Data
{
	/// <summary>
	/// Data of one curve shown by a curve view model; comment, color and description come
	/// through ICurveDataComment, ICurveDataColor and ICurveDataDescription.
	/// </summary>
	public interface ICurveData : IData
	{
	}
}
