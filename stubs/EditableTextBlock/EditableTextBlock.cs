// Stand-in for the EditableTextBlock control (Borgstrup.EditableTextBlock), a source-only control that no
// registry serves: a text that turns into a text box while IsInEditMode is set, if IsEditable allows it.
// Enter or leaving the box ends the edit and keeps the typed text; Escape ends it and restores the text.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Borgstrup.EditableTextBlock
{
    public class EditableTextBlock : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(EditableTextBlock),
            new PropertyMetadata(true));
        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock),
            new PropertyMetadata(false, (d, e) => ((EditableTextBlock)d).ShowMode()));

        private readonly TextBlock block = new TextBlock();
        private readonly TextBox box = new TextBox();
        private string oldText;

        public EditableTextBlock()
        {
            block.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this });
            box.SetBinding(TextBox.TextProperty, new Binding("Text") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            box.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter) IsInEditMode = false;
                else if (e.Key == Key.Escape) { Text = oldText; IsInEditMode = false; }
            };
            box.LostKeyboardFocus += (s, e) => IsInEditMode = false;
            Content = block;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        private void ShowMode()
        {
            if (IsInEditMode && IsEditable)
            {
                oldText = Text;
                Content = box;
                box.Dispatcher.BeginInvoke(new System.Action(() => { box.Focus(); box.SelectAll(); }));
            }
            else
            {
                Content = block;
            }
        }
    }
}
