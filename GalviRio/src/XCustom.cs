namespace GalviRio
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// A shape given as path markup (triangle, arrow, star ...), stretched over the box from the
    /// press point to the pointer.
    /// </summary>
    public class XCustom : XShape, IShape
    {
        private Path Drawing;
        private readonly string PathData;

        public XCustom(ToastPopUP ToastPopUp, string pathData) : base(ToastPopUp)
        {
            PathData = pathData;
        }

        public void Create(Point e)
        {
            IsDrawing = true;
            StartPoint = e;
            Drawing = new Path()
            {
                Data = Geometry.Parse(PathData),
                Stretch = Stretch.Fill,
                Fill = Drawer.fillShape ? new SolidColorBrush(Drawer.selectedColor) : new SolidColorBrush(Colors.Transparent),
                Stroke = new SolidColorBrush(Drawer.selectedColor),
                StrokeThickness = Drawer.thickness,
                Width = 0,
                Height = 0,
                Opacity = 0.5,
                Tag = this,
                Uid = Guid.NewGuid().ToString()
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
            // Mirrors the shape so a drag up or left extends from the start point toward the
            // pointer.
            Drawing.RenderTransform = new ScaleTransform(x < 0 ? -1 : 1, y < 0 ? -1 : 1);
            Drawing.Width = Math.Abs(x);
            Drawing.Height = Math.Abs(y);
        }
    }
}
