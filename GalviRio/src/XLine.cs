/*
 * Draws a straight line on the whiteboard's InkCanvas. Create drops a zero-length, half-opaque
 * line at the press point. Update drags its far end to follow the pointer. Finish then either
 * abandons a line that never moved or pins the finished line at the top-left corner of its
 * bounding box. Create must run before Update and Finish, because Finish reads Drawing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GalviRio
{
    /// <summary>
    /// Create a Line
    /// </summary>
    public class XLine : XShape, IShape
    {
        private Line Drawing;

        public XLine(ToastPopUP ToastPopUp) : base(ToastPopUp)
        {
            this.Drawer = ToastPopUp;
            this.inkCanvas = this.Drawer.Whiteboard.InkCanvas;
        }

        public XLine()
        {
        }

        public void Create(Point e)
        {
            IsDrawing = true;
            StartPoint = e;
            // All four coordinates start at the press point, so the line begins with zero length.
            // The 0.5 opacity lasts until Finish applies the drawer's opacity.
            Drawing = new Line()
            {
                X1 = e.X,
                Y1 = e.Y,
                X2 = e.X,
                Y2 = e.Y,
                Stroke = new SolidColorBrush(Drawer.selectedColor),
                StrokeThickness = Drawer.thickness,
                Opacity = 0.5,
                Tag = this,
                Uid = System.Guid.NewGuid().ToString(),
            };
            OwnedShape = Drawing;
            inkCanvas.Children.Add(Drawing);
            Drawer.IsObjectCreating = true;
        }

        public void Update(Point e)
        {
            if (!IsDrawing)
                return;

            // Only the end point moves; X1 and Y1 stay at the press point.
            Drawing.X2 = e.X;
            Drawing.Y2 = e.Y;


        }

        /// <summary>
        /// This hides the base Finish rather than overriding it, so a call through an XShape
        /// reference runs only the base version.
        /// </summary>
        public new void Finish()
        {
            base.Finish();

            // The line still has zero length, meaning the pointer was released exactly where it
            // was pressed.
            if (Drawing.X1 == Drawing.X2 && Drawing.Y1 == Drawing.Y2)
            {
                //Dont add the issue when it was released and the coordinates are the same with the start position of the mouse
                Cancel();
                return;
            }
            else
            {
                Drawing.Stretch = Stretch.Uniform;

                var _x = System.Math.Min(Drawing.X1, Drawing.X2);
                var _y = System.Math.Min(Drawing.Y1, Drawing.Y2);

                // Places the line at the smaller of each coordinate pair, moved back by half the
                // stroke width. For X1=10, X2=50 and thickness 4, the left edge is 10-2=8.
                InkCanvas.SetLeft(Drawing, _x - Drawer.thickness / 2);
                InkCanvas.SetTop(Drawing, _y - Drawer.thickness / 2);

            }


        }
    }
}
