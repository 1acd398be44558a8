/*
 * Builds AvalonEdit fold regions for shader text by running one regex, whose pattern comes from
 * resources, over the whole document. Each capture of the "Scope_Groups" group that spans a line
 * break becomes a folding. The TextDocument overload reports no error and defers to the
 * ITextSource overload, which returns the foldings sorted by start offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using System.Text.RegularExpressions;

namespace FxArchitect
{
    public class HLSLFoldingStrategy : AbstractFoldingStrategy
    {
        Regex regex;

        public HLSLFoldingStrategy()
        {
            regex = new Regex(
            FxResources.Regex_ScopeGroups, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
        }

        public override IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset)
        {
            // A value of -1 tells AvalonEdit that no parse error was found.
            firstErrorOffset = -1;
            return CreateNewFoldings(document);
        }

        public IEnumerable<NewFolding> CreateNewFoldings(ITextSource document)
        {
            List<NewFolding> list = new List<NewFolding>();

            var regexMatches = regex.Matches(document.Text);
            foreach (Match m in regexMatches)
            {
                if (!m.Success) continue;

                var mGroup = m.Groups["Scope_Groups"];
                if (mGroup == null || !mGroup.Success)
                    continue;

                foreach (Capture mCapture in mGroup.Captures)
                {
                    // Single-line scopes are skipped, since folding them would hide nothing.
                    if (mCapture.Value.Contains("\r") || mCapture.Value.Contains("\n"))
                    {
                        var fold = new NewFolding(mCapture.Index, mCapture.Index + mCapture.Length);
                        list.Add(fold);
                    }
                }
            }

            // AvalonEdit expects new foldings ordered by start offset, and captures gathered from
            // separate matches need not arrive in that order.
            list.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));

            return list;
        }
    }
}
