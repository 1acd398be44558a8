// Stand-in for the Direct3D fx_2_0 effect compiler behind SharpDX.Direct3D9 and SlimDX, which no
// served package offers here. It expands #include "name" through the caller's include handler and
// reports, in the compiler's message form, unbalanced braces and parentheses (X3000), includes that
// can't be opened or that include themselves (X1507) and compile targets whose function is defined
// nowhere (X3004). It checks nothing else; the "compiled code" is the expanded source.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace FxCompiler
{
    public static class EffectCompiler
    {
        private static readonly Regex include = new Regex(@"^[ \t]*#[ \t]*include[ \t]*""(?<name>[^""]*)""", RegexOptions.Multiline);
        private static readonly Regex commentOrString = new Regex(@"//[^\n]*|/\*[\s\S]*?\*/|""[^""\n]*""");
        private static readonly Regex function = new Regex(@"\b(?<name>\w+)\s*\([^()]*\)\s*(?::\s*\w+\s*)?\{");
        private static readonly Regex compile = new Regex(@"\bcompile\s+\w+\s+(?<name>\w+)\s*\(");

        /// <summary>
        /// Returns the source with its includes expanded, or null when errors were found; errors
        /// holds one message line each. The main source is reported as "memory".
        /// </summary>
        public static string Compile(string source, Func<string, Stream, Stream> open, Action<Stream> close, out string errors)
        {
            List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
            StringBuilder messages = new StringBuilder();
            string code = Expand("memory", source, null, open, close, files, messages, new Stack<string>());

            // Comments and strings are blanked, keeping the line breaks, so that positions hold.
            var cleaned = files.Select(f => new KeyValuePair<string, string>(f.Key, commentOrString.Replace(f.Value, m => Regex.Replace(m.Value, "[^\n]", " ")))).ToList();
            HashSet<string> defined = new HashSet<string>(cleaned.SelectMany(f => function.Matches(f.Value).Cast<Match>().Select(m => m.Groups["name"].Value)));
            foreach (var file in cleaned)
            {
                CheckBalance(file.Key, file.Value, messages);
                foreach (Match m in compile.Matches(file.Value))
                    if (!defined.Contains(m.Groups["name"].Value))
                        Report(messages, file.Key, file.Value, m.Groups["name"].Index, 3004, "undeclared identifier '" + m.Groups["name"].Value + "'");
            }

            errors = messages.ToString();
            return errors.Length == 0 ? code : null;
        }

        /// <summary>
        /// The names in expanding are the files whose expansion is under way; one of them included
        /// again is reported rather than followed.
        /// </summary>
        private static string Expand(string fileName, string text, Stream parent, Func<string, Stream, Stream> open, Action<Stream> close, List<KeyValuePair<string, string>> files, StringBuilder messages, Stack<string> expanding)
        {
            files.Add(new KeyValuePair<string, string>(fileName, text));
            expanding.Push(fileName);
            string expanded = include.Replace(text, m =>
            {
                string name = m.Groups["name"].Value;
                if (expanding.Contains(name, StringComparer.OrdinalIgnoreCase))
                {
                    Report(messages, fileName, text, m.Groups["name"].Index, 1507, "recursive #include of '" + name + "'");
                    return string.Empty;
                }
                Stream stream;
                try
                {
                    stream = open(name, parent);
                }
                catch (Exception)
                {
                    stream = null;
                }
                if (stream == null)
                {
                    Report(messages, fileName, text, m.Groups["name"].Index, 1507, "failed to open source file: '" + name + "'");
                    return string.Empty;
                }
                try
                {
                    string included = new StreamReader(stream).ReadToEnd();
                    return Expand(name, included, stream, open, close, files, messages, expanding);
                }
                finally
                {
                    close(stream);
                }
            });
            expanding.Pop();
            return expanded;
        }

        private static void CheckBalance(string fileName, string text, StringBuilder messages)
        {
            Stack<char> open = new Stack<char>();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '{' || c == '(')
                    open.Push(c);
                else if (c == '}' || c == ')')
                {
                    if (open.Count == 0 || open.Pop() != (c == '}' ? '{' : '('))
                    {
                        Report(messages, fileName, text, i, 3000, "syntax error: unexpected token '" + c + "'");
                        return;
                    }
                }
            }
            if (open.Count > 0)
                Report(messages, fileName, text, text.Length, 3000, "syntax error: unexpected end of file");
        }

        private static void Report(StringBuilder messages, string fileName, string text, int index, int code, string message)
        {
            int lineStart = index == 0 ? 0 : text.LastIndexOf('\n', index - 1) + 1;
            int line = 1 + text.Take(index).Count(c => c == '\n');
            messages.AppendFormat("{0}({1},{2}): error X{3}: {4}\n", fileName, line, index - lineStart + 1, code, message);
        }
    }
}
