// Stand-in for AvalonEdit's highlighting (ICSharpCode.AvalonEdit.Highlighting): it reads an .xshd
// syntax definition; the stand-in's TextBox can't colour text, so the editor only keeps it.
using System.Xml;
using System.Xml.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
    }

    public class HighlightingManager
    {
        private static readonly HighlightingManager instance = new HighlightingManager();

        public static HighlightingManager Instance { get { return instance; } }
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        public static IHighlightingDefinition Load(XmlReader reader, HighlightingManager resolver)
        {
            XElement.Load(reader);
            return new XshdDefinition();
        }

        private class XshdDefinition : IHighlightingDefinition
        {
        }
    }
}
