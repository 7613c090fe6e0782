namespace GalviRio
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// An arrow from the press point to the pointer: the shaft and a two-stroke head at the end.
    /// </summary>
    public class XArrow : XShape, IShape
    {
        private Path Drawing;

        public XArrow(ToastPopUP ToastPopUp) : base(ToastPopUp)
        {
        }

        public void Create(Point e)
        {
            IsDrawing = true;
            StartPoint = e;
            Drawing = new Path()
            {
                Stroke = new SolidColorBrush(Drawer.selectedColor),
                StrokeThickness = Drawer.thickness,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                Opacity = 0.5,
                Tag = this,
                Uid = Guid.NewGuid().ToString(),
                Data = ArrowGeometry(e, e)
            };
            OwnedShape = Drawing;
            inkCanvas.Children.Add(Drawing);
            Drawer.IsObjectCreating = true;
        }

        public void Update(Point e)
        {
            if (!IsDrawing)
                return;

            Drawing.Data = ArrowGeometry(StartPoint, e);
        }

        private Geometry ArrowGeometry(Point start, Point end)
        {
            Vector direction = end - start;
            double headLength = Math.Min(direction.Length / 3, 10 + Drawer.thickness * 2);
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(start, false, false);
                context.LineTo(end, true, true);
                if (direction.Length > 0)
                {
                    direction.Normalize();
                    Matrix rotation = Matrix.Identity;
                    rotation.Rotate(30);
                    Point wing1 = end - direction * rotation * headLength;
                    rotation.Rotate(-60);
                    Point wing2 = end - direction * rotation * headLength;
                    context.BeginFigure(wing1, false, false);
                    context.LineTo(end, true, true);
                    context.LineTo(wing2, true, true);
                }
            }
            geometry.Freeze();
            return geometry;
        }
    }
}
