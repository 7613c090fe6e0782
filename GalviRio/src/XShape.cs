/*
 * Holds the state shared by the drawable shapes: the owning ToastPopUP, its InkCanvas, the press
 * point, a fresh Id and the Shape placed on the canvas. Subclasses set IsDrawing and OwnedShape in
 * Create, and Finish ends the drawing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace GalviRio
{
    public class XShape
    {
        internal bool IsDrawing;
        public Point StartPoint;
        public string Id;
        public InkCanvas inkCanvas;
        public ToastPopUP Drawer;
        public Shape OwnedShape;
        public XShape(ToastPopUP ToastPopUp)
        {
            this.Drawer = ToastPopUp;
            inkCanvas = Drawer.Whiteboard.InkCanvas;
            Id = System.Guid.NewGuid().ToString();
        }

        // default constructor
        public XShape()
        {
        }

        public virtual void Finish()             //Mouse is realseased
        {
            this.IsDrawing = false;
            // OwnedShape must already be set by Create. This replaces the 0.5 preview opacity, and
            // the drawer flags then report that drawing has ended.
            OwnedShape.Opacity = Drawer.ShapeOpacity;  //Bring back the opacity
            Drawer.IsObjectCreating = false;
            Drawer.IsDrawEnded = true;
        }
        public void Cancel()
        {
        }

    }
}
