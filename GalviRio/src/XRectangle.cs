/*
 * Draws a rectangle on the whiteboard's InkCanvas by rubber-banding from the press point. Create
 * places a zero-sized, half-opaque rectangle at that point. Each Update resizes it to the
 * pointer's distance and mirrors it so it grows toward the pointer. Finish is inherited from
 * XShape.
 */
namespace GalviRio
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public class XRectangle : XShape, IShape
    {
        private Rectangle Drawing;

        public XRectangle(ToastPopUP ToastPopUp) : base(ToastPopUp)
        {
            this.Drawer = ToastPopUp;
            this.inkCanvas = this.Drawer.Whiteboard.InkCanvas;
        }

        /// <summary>
        /// Leaves Drawer and inkCanvas unset, so Create would fail on an object built this way.
        /// </summary>
        public XRectangle()
        {
        }


        public void Create(Point e)
        {
            IsDrawing = true;
            StartPoint = e;
            Drawing = new Rectangle()
            {
                Fill = Drawer.fillShape ? new SolidColorBrush(Drawer.selectedColor) : new SolidColorBrush(Colors.Transparent),
                Stroke = new SolidColorBrush(Drawer.selectedColor),
                StrokeThickness = Drawer.thickness,
                Width = 0,
                Height = 0,
                Opacity = 0.5,
                Tag = this
            };
            OwnedShape = Drawing;
            InkCanvas.SetLeft(Drawing, e.X);
            InkCanvas.SetTop(Drawing, e.Y);
            inkCanvas.Children.Add(Drawing);
            Drawer.IsObjectCreating = true;
        }

        public void Update(Point e)
        {
            if (!IsDrawing)
                return;

            var x = e.X - StartPoint.X;
            var y = e.Y - StartPoint.Y;
            // p and q are the drag direction on each axis. For a start at (100,100) and the
            // pointer at (60,130): x=-40 and y=30, so p=-1, q=1, Width=40 and Height=30.
            int p = x < 0 ? -1 : 1;
            int q = y < 0 ? -1 : 1;

            // Flipping about the element's top-left corner, which sits on the start point, makes a
            // leftward or upward drag extend the rectangle back toward the pointer.
            Drawing.RenderTransform = new ScaleTransform(p, q);

            // With left Shift held, the side length comes only from the horizontal distance. The
            // example above becomes 40 by 40, still flipped by q.
            if (Keyboard.IsKeyDown(Key.LeftShift))
            {
                Drawing.Width = System.Math.Abs(x);
                Drawing.Height = Drawing.Width;    //forceful to make width equal with height
            }
            else
            {
                Drawing.Width = System.Math.Abs(x);
                Drawing.Height = System.Math.Abs(y);
            }
        }
    }
}
