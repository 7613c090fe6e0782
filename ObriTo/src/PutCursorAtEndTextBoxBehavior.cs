/*
 * Attached behavior that moves a TextBox caret to the end of its text each time the box gets
 * focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace ObriTo
{
    class PutCursorAtEndTextBoxBehavior : Behavior<UIElement>
    {
        private TextBox _textBox;

        protected override void OnAttached()
        {
            base.OnAttached();

            // Attached to any UIElement that is not a TextBox, the behavior stays inert and no
            // handler is hooked.
            this._textBox = this.AssociatedObject as TextBox;
            if (this._textBox == null)
            {
                return;
            }

            this._textBox.GotFocus += TextBoxGotFocus;
        }

        protected override void OnDetaching()
        {
            if (this._textBox == null)
            {
                return;
            }

            this._textBox.GotFocus -= TextBoxGotFocus;

            base.OnDetaching();
        }

        private void TextBoxGotFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            // Text.Length is the position after the final character, and empty text gives 0.
            this._textBox.CaretIndex = this._textBox.Text.Length;
        }
    }
}
