/*
 * Static helpers that compile the scope and variable patterns from resources once,
 * case-insensitively and with pattern whitespace ignored, and run them over raw shader source.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace FxArchitect
{
    public static class RegexHelper
    {
        /// <summary>
        /// These are the same flags that each regex field below passes to its constructor.
        /// </summary>
        public const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace;

        /// <summary>
        /// Built during type initialization, so an invalid resource pattern surfaces as a
        /// TypeInitializationException on first use of the class.
        /// </summary>
        private static Regex rxVariable = new Regex(FxResources.Regex_Variables, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
        private static Regex rxAnalyzeScope = new Regex(FxResources.Regex_Analyze_Scope, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
        
        public static void AnalyzeFile(string shaderCode)
        {
            //find all scopes
            var scopeMatches = rxAnalyzeScope.Matches(shaderCode);

            //find all variables
            var variables = rxVariable.Matches(shaderCode);

            //walk the scopes
            foreach (Match m in scopeMatches)
            {
                var groups = m.Groups["Scope_Groups"];
                var blocks = m.Groups["Scope_Blocks"];
            }
        }

        /// <summary>
        /// Matches are copied in left-to-right source order, and the list is empty when nothing
        /// matches.
        /// </summary>
        public static List<Match> FindVariables(string shaderCode)
        {
            var matches = new List<Match>();
            foreach (Match m in rxVariable.Matches(shaderCode))
                matches.Add(m);
            return matches;
        }
    }
}
