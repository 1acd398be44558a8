/*
 * Compilation failure carrying, besides the message, the reporting file name and the
 * line-and-column text; both are null when the compiler output gave no location.
 */
using System;

namespace Effect_Architect
{
    internal class InvalidEffectException : Exception
    {
        string fileName;
        string lineAndColumn;


        public string Filename
        {
            get { return fileName; }
        }
        public string LineAndColumn
        {
            get { return lineAndColumn; }
        }

        public InvalidEffectException(string fileName, string lineAndColumn, string message) : base(message)
        {
            this.fileName = fileName;
            this.lineAndColumn = lineAndColumn;
        }
    }
}
