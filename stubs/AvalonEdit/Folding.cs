// Stand-in for AvalonEdit's folding (ICSharpCode.AvalonEdit.Folding): a strategy computes the
// foldings and hands them to the manager. The stand-in's TextBox can't fold, so the manager shows
// none.
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Folding
{
    public class NewFolding
    {
        public NewFolding(int startOffset, int endOffset)
        {
            StartOffset = startOffset;
            EndOffset = endOffset;
        }

        public int StartOffset { get; set; }
        public int EndOffset { get; set; }
    }

    public class FoldingManager
    {
        public static FoldingManager Install(TextArea textArea)
        {
            return new FoldingManager();
        }

        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
        }
    }

    public abstract class AbstractFoldingStrategy
    {
        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            int firstErrorOffset;
            IEnumerable<NewFolding> foldings = CreateNewFoldings(document, out firstErrorOffset);
            manager.UpdateFoldings(foldings, firstErrorOffset);
        }

        public abstract IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset);
    }
}
