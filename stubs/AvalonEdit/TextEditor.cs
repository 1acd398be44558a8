// Stand-in for AvalonEdit's editor control (ICSharpCode.AvalonEdit): a WPF TextBox kept in step
// with a TextDocument. It shows no line numbers, foldings or colours.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit
{
    public struct TextViewPosition
    {
        public TextViewPosition(TextLocation location)
        {
            Location = location;
        }

        public TextLocation Location { get; private set; }
    }

    public class TextEditor : ContentControl
    {
        private readonly DispatcherTimer hoverTimer;

        public TextEditor()
        {
            Document = new TextDocument();
            TextArea = new TextArea();
            Content = TextArea;

            TextView view = TextArea.TextView;
            view.SetBinding(BackgroundProperty, new Binding("Background") { Source = this });
            view.SetBinding(ForegroundProperty, new Binding("Foreground") { Source = this });
            view.TextChanged += (s, e) => { if (view.Text != Document.Text) Document.Text = view.Text; };
            Document.TextChanged += Document_TextChanged;

            hoverTimer = new DispatcherTimer { Interval = SystemParameters.MouseHoverTime };
            hoverTimer.Tick += HoverTimer_Tick;
        }

        /// <summary>
        /// The document can't be replaced in this stub, unlike AvalonEdit, whose
        /// TextEditor.Document is a settable dependency property.
        /// </summary>
        public TextDocument Document { get; private set; }
        public TextArea TextArea { get; private set; }
        public bool ShowLineNumbers { get; set; }
        public IHighlightingDefinition SyntaxHighlighting { get; set; }

        public string Text
        {
            get { return Document.Text; }
            set { Document.Text = value; }
        }

        public bool WordWrap
        {
            get { return TextArea.TextView.TextWrapping == TextWrapping.Wrap; }
            set { TextArea.TextView.TextWrapping = value ? TextWrapping.Wrap : TextWrapping.NoWrap; }
        }

        public event EventHandler TextChanged;

        /// <summary>
        /// Raised when the mouse rests over the editor for the system's hover time.
        /// </summary>
        public event MouseEventHandler MouseHover;

        public void Load(string fileName)
        {
            Text = File.ReadAllText(fileName);
        }

        public void Save(string fileName)
        {
            File.WriteAllText(fileName, Text);
        }

        public void Select(int start, int length)
        {
            TextArea.TextView.Select(start, length);
        }

        public TextViewPosition? GetPositionFromPoint(Point point)
        {
            int offset = TextArea.TextView.GetCharacterIndexFromPoint(TranslatePoint(point, TextArea.TextView), false);
            if (offset < 0)
                return null;
            return new TextViewPosition(Document.GetLocation(offset));
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            hoverTimer.Stop();
            hoverTimer.Start();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            hoverTimer.Stop();
        }

        private void HoverTimer_Tick(object sender, EventArgs e)
        {
            hoverTimer.Stop();
            if (MouseHover != null)
                MouseHover(this, new MouseEventArgs(Mouse.PrimaryDevice, Environment.TickCount));
        }

        private void Document_TextChanged(object sender, EventArgs e)
        {
            if (TextArea.TextView.Text != Document.Text)
                TextArea.TextView.Text = Document.Text;
            if (TextChanged != null)
                TextChanged(this, e);
        }
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea : ContentControl
    {
        public TextArea()
        {
            TextView = new TextView();
            Content = TextView;
            TextView.PreviewTextInput += (s, e) => { if (TextEntering != null) TextEntering(this, e); };
            TextView.AddHandler(TextInputEvent, new TextCompositionEventHandler((s, e) => { if (TextEntered != null) TextEntered(this, e); }), true);
        }

        public TextView TextView { get; private set; }

        public event TextCompositionEventHandler TextEntering;
        public event TextCompositionEventHandler TextEntered;
    }
}

namespace ICSharpCode.AvalonEdit.Rendering
{
    /// <summary>
    /// The box that shows and edits the text.
    /// </summary>
    public class TextView : TextBox
    {
        public TextView()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            // A selection made from elsewhere, such as the error list, shows without the focus.
            IsInactiveSelectionHighlightEnabled = true;
            FontFamily = new FontFamily("Consolas");
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
    }
}
