/*
 * String codes for whiteboard tools, canvas visibility and text alignment; being strings, they
 * compare against text with no parsing.
 */
namespace GalviRio {
    static class WhiteBoardTool {
        public const string ArrowCursor = "1";
        public const string Pen = "2";
        public const string Eraser = "3";
        public const string ClearWB = "4";
        public const string CloseWB = "5";
        public const string CaptureWB = "6";
        public const string Add_Text = "7";
        public const string Shape = "8";
        public const string HighLighter = "9";
        public const string EditMode = "10";

        /// <summary>
        /// These groups reuse the same digits, so "1" means ArrowCursor, ShowCanvas or CenterAllign
        /// depending on which group is being read.
        /// </summary>
        public const string ShowCanvas = "1";
        public const string HideCanvas = "0";

        public const string LeftAllign = "0";
        public const string CenterAllign = "1";
        public const string RightAllign = "2";
    }
}
