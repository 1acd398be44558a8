/*
 * Holds one effect-compiler diagnostic, with its position fields kept as strings.
 */
using System;

namespace FxArchitect
{
    public class XEffectErrorOrWarning
    {
        public FxInfo Source { get; set; }
        public string Description { get; set; }
        public string File { get; set; }
        public string Line { get; set; }
        public string Column { get; set; }
        public string Root { get; set; }
        public string Type { get; set; }
        public bool IsWarning { get; set; }
        /// <summary>
        /// Backed only by IsWarning, so a new instance counts as an error until IsWarning is set.
        /// </summary>
        public bool IsError { get { return !IsWarning; } set { IsWarning = !value; } }
    }
}
