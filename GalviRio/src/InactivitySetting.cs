/*
 * Holds one inactivity-timeout choice: its position on a slider, the timeout value kept as a
 * string, and the text shown for it.
 */
namespace GalviRio
{
    public class InactivitySetting
    {
        public int SliderIndex { get; set; }
        public string TimeoutValue { get; set; }
        public string DisplayText { get; set; }

        public InactivitySetting(int sliderIndex, string timeoutValue, string displayText)
        {
            SliderIndex = sliderIndex;
            TimeoutValue = timeoutValue;
            DisplayText = displayText;
        }
    }
}
