/*
 * Computes HLSL folding regions with one regex pass over the text, turning each multi-line capture
 * of the FoldingGroups group into a folding and returning them sorted by start offset.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using System;

namespace Effect_Architect
{
    public class HLSLFoldingStrategy : AbstractFoldingStrategy
    {
        private Regex regex;

        public HLSLFoldingStrategy()
        {
            regex = new Regex("(?x:\r\n(?>\r\n\t(?<FoldingGroups>(?://[^\\r\\n]*[\\r\\n]{1,2}){2,})\r\n|\r\n\t(?<FoldingGroups>/\\*(?:[^*/]|(?!\\*)/|\\*(?<!/))+\\*/)\r\n|\r\n\t\\{ (?<Scope_Level>)(?<Scope_Current>)\r\n|\r\n\t(?=\\})\r\n\t(?<FoldingGroups-Scope_Current>)\r\n\t(?(?<=\\{\\k<FoldingGroups>)(?<-Scope_Level>\\}))\r\n|\r\n\t(?:(?!/)/|/(?!\\*)|(?!/)\\*|[^{}/*\\r\\n]+|\\s*)\r\n)+\r\n\r\n(?(Scope_Level)(?!))\r\n)");
        }

        public override IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset)
        {
            firstErrorOffset = -1;
            return CreateNewFoldings(document);
        }

        public IEnumerable<NewFolding> CreateNewFoldings(ITextSource document)
        {
            List<NewFolding> newFoldings = new List<NewFolding>();

            MatchCollection mc = regex.Matches(document.Text);

            foreach (Match m in mc)
            {
                Group g = m.Groups["FoldingGroups"];
                if (g == null)
                    continue;

                foreach (Capture c in g.Captures)
                {
                    // Single-line spans such as { x } yield no folding.
                    if (c.Value.Contains("\r") || c.Value.Contains("\n"))
                    {
                        NewFolding nf = new NewFolding(c.Index, c.Index + c.Length);
                        newFoldings.Add(nf);
                    }
                }
            }

            // Inner scopes close first, so captures arrive out of order; AvalonEdit expects
            // foldings in ascending start order.
            newFoldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));
            return newFoldings;
        }
    }
}
