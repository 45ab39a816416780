namespace Common.Interfaces.Core.RemHit
{
	/// <summary>
	/// Length and delay that set the window of each sample stream.
	/// </summary>
	public interface ISampleStreamProperties
	{
		/// <value>The sample length.</value>
		double SampleLength { get; set; }
		/// <value>The sample delay.</value>
		double SampleDelay { get; set; }
	}
}
