// Stand-in for AvalonEdit's document model (ICSharpCode.AvalonEdit.Document): the text, its lines
// and offsets. Lines and columns count from 1. It needs no WPF.
using System;
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Document
{
    public interface ITextSource
    {
        string Text { get; }
    }

    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
    }

    public struct TextLocation
    {
        public TextLocation(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; private set; }
        public int Column { get; private set; }
    }

    /// <summary>
    /// A line of the document; its length leaves out the line break.
    /// </summary>
    public class DocumentLine : ISegment
    {
        internal DocumentLine(int offset, int length)
        {
            Offset = offset;
            Length = length;
        }

        public int Offset { get; private set; }
        public int Length { get; private set; }
        public int EndOffset { get { return Offset + Length; } }
    }

    public class TextDocument : ITextSource
    {
        private string text = string.Empty;
        private int updateLevel;
        private bool changedInUpdate;

        /// <summary>
        /// Raised after each change, or once at EndUpdate for the changes made since BeginUpdate.
        /// </summary>
        public event EventHandler TextChanged;

        public string Text
        {
            get { return text; }
            set
            {
                // A null text becomes empty in this stub, unlike AvalonEdit, whose TextDocument
                // throws ArgumentNullException.
                text = value ?? string.Empty;
                OnTextChanged();
            }
        }

        public int LineCount { get { return LineStarts().Count; } }

        public DocumentLine GetLineByNumber(int number)
        {
            List<int> starts = LineStarts();
            if (number < 1 || number > starts.Count)
                throw new ArgumentOutOfRangeException("number", number, "Value must be between 1 and " + starts.Count);

            int start = starts[number - 1];
            int end = number < starts.Count ? starts[number] : text.Length;
            if (end > start && text[end - 1] == '\n')
                end--;
            if (end > start && text[end - 1] == '\r' && number < starts.Count)
                end--;
            return new DocumentLine(start, end - start);
        }

        public int GetOffset(int line, int column)
        {
            DocumentLine documentLine = GetLineByNumber(line);
            if (column <= 0)
                return documentLine.Offset;
            if (column > documentLine.Length)
                return documentLine.EndOffset;
            return documentLine.Offset + column - 1;
        }

        public int GetOffset(TextLocation location)
        {
            return GetOffset(location.Line, location.Column);
        }

        /// <summary>
        /// An offset past the end of the text gives a location beyond the last line here, unlike
        /// AvalonEdit, which throws ArgumentOutOfRangeException.
        /// </summary>
        public TextLocation GetLocation(int offset)
        {
            List<int> starts = LineStarts();
            int line = starts.FindLastIndex(start => start <= offset);
            return new TextLocation(line + 1, offset - starts[line] + 1);
        }

        public string GetText(int offset, int length)
        {
            return text.Substring(offset, length);
        }

        public void Remove(ISegment segment)
        {
            Replace(segment.Offset, segment.Length, string.Empty);
        }

        public void Replace(int offset, int length, string newText)
        {
            text = text.Remove(offset, length).Insert(offset, newText);
            OnTextChanged();
        }

        public void BeginUpdate()
        {
            updateLevel++;
        }

        public void EndUpdate()
        {
            if (--updateLevel == 0 && changedInUpdate)
            {
                changedInUpdate = false;
                OnTextChanged();
            }
        }

        private void OnTextChanged()
        {
            if (updateLevel > 0)
                changedInUpdate = true;
            else if (TextChanged != null)
                TextChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The offset where each line starts; "\r\n", "\n" and "\r" each end a line.
        /// </summary>
        private List<int> LineStarts()
        {
            List<int> starts = new List<int> { 0 };
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    i++;
                if (text[i] == '\r' || text[i] == '\n')
                    starts.Add(i + 1);
            }
            return starts;
        }
    }
}
