namespace Common.ElvaNia
{
	public class EvenAxisStrokeConverter : BaseAxisStrokeConverter
	{
		/// <summary>
		/// Every even value is primary, including 0 and even negatives.
		/// </summary>
		protected override bool IsPrimary(int x)
		{
            // Will be mostly used in Loudness Discomfort levels.
			return x % 2 == 0;
		}
	}
}
