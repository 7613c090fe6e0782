namespace GalviRio
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public class XEllipse : XShape, IShape
    {
        private Ellipse Drawing;

        public XEllipse(ToastPopUP ToastPopUp) : base(ToastPopUp)
        {
            this.Drawer = ToastPopUp;
            this.inkCanvas = this.Drawer.Whiteboard.InkCanvas;
        }

        public XEllipse()
        {
        }

        /// <summary>
        /// Places a zero-size ellipse at the press point; Update grows it and Finish restores
        /// opacity.
        /// </summary>
        public void Create(Point e)
        {
            IsDrawing = true;
            StartPoint = e;
            Drawing = new Ellipse()
            {
                Fill = Drawer.fillShape ? new SolidColorBrush(Drawer.selectedColor) : new SolidColorBrush(Colors.Transparent),
                Stroke = new SolidColorBrush(Drawer.selectedColor),
                StrokeThickness = Drawer.thickness,
                Width = 0,
                Height = 0,
                Opacity = 0.5,
                Tag = this,
                Uid = System.Guid.NewGuid().ToString(),
            };
            OwnedShape = Drawing;
            InkCanvas.SetLeft(Drawing, e.X);
            InkCanvas.SetTop(Drawing, e.Y);
            inkCanvas.Children.Add(Drawing);
            Drawer.IsObjectCreating = true;

        }

        /// <summary>
        /// Ignored unless Create has run and Finish has not.
        /// </summary>
        public void Update(Point e)
        {
            if (!IsDrawing)
                return;

            var x = e.X - StartPoint.X;
            var y = e.Y - StartPoint.Y;
            // Drag direction sign: dragging left gives -1, otherwise 1, zero included.
            var p = x < 0 ? -1 : 1;   //reference for horizontal and vector distances
            var q = y < 0 ? -1 : 1;   //reference for vertical and vector distance

            // A negative scale mirrors the shape about its top-left, so dragging up or left grows
            // it toward the pointer while Width and Height stay non-negative.
            Drawing.RenderTransform = new ScaleTransform(p, q);     //sets the direction of the drawing to always stay in the same direction where the reference points to

            // Only the left Shift key is checked; with it held, height copies width, so vertical
            // movement is ignored.
            if (Keyboard.IsKeyDown(Key.LeftShift))          //hold SHIFT KEY to perfect circle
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
