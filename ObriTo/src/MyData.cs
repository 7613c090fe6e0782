/*
 * A data item for a multi-select text box: DisplayText is the text shown, alongside user fields
 * set by whoever fills it.
 */
namespace ObriTo
{
    public class MyData : MultiSelectTextBox.IMultiSelctTextBoxData
    {
        public MyData() : base()
        {
        }

        public MyData(string name)
        {
            this.DisplayText = name;
        }
        public string DisplayText { get; set; }
        public string username { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string proxy_topic { get; set; }
        public bool admin { get; set; }
    }
}
