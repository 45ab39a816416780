/*
 * Event data carrying one new slider value as a double.
 */
namespace Common.Print.Data.Events
{
    public class SliderValueEventArgs
    {
        public SliderValueEventArgs()
        {
        }

        public double NewSliderValue { get; set; }
    }
}
