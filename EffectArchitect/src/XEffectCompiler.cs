using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D9;

namespace Effect_Architect
{
    static class XEffectCompiler
    {
        const string fxProfile = "fx_2_0";
        public static ShaderBytecode Compile(string effectCode, IEffectLogger logger, string rootDirectory)
        {
            return Compile(effectCode, logger, rootDirectory, true);
        }

        /// <summary>
        /// The WINDOWS macro is always defined.
        /// </summary>
        public static ShaderBytecode Compile(string effectCode, IEffectLogger logger, string rootDirectory, bool debugBuild)
        {
            Macro[] macros = new Macro[]
            {
                new Macro("WINDOWS", null),
            };

            // root directory is needed for "#include"
            Include include = new IncludeHandler(rootDirectory);
            ShaderFlags shaderFlags = 0;

            ShaderBytecode effectCompiledNew;

            // Without debugBuild, the first attempt uses optimized default flags (0). A retry uses
            // Debug and SkipOptimization.
            if (debugBuild == false)
            {
                try
                {
                    effectCompiledNew = CompileEffect(effectCode, fxProfile, shaderFlags, macros, include, logger);
                }
                catch (InvalidEffectException)
                {
                    logger.ClearLog();
                    // Try compiling again, but with flags this time.
                    shaderFlags = ShaderFlags.Debug | ShaderFlags.SkipOptimization;
                    effectCompiledNew = CompileEffect(effectCode, fxProfile, shaderFlags, macros, include, logger);
                }
            }
            else
            {
                shaderFlags = ShaderFlags.Debug | ShaderFlags.SkipOptimization;
                effectCompiledNew = CompileEffect(effectCode, fxProfile, shaderFlags, macros, include, logger);
            }
            return effectCompiledNew;
        }

        private static ShaderBytecode CompileEffect(string effectCode, string profile, ShaderFlags shaderFlags, Macro[] macros, Include include, IEffectLogger logger)
        {
            try
            {
                // CompileEffect never returns a failure value. A compile error always surfaces as
                // InvalidEffectException.
                return ShaderBytecode.Compile(effectCode, profile, shaderFlags, macros, include);
            }
            catch (CompilationException e)
            {
                ProcessErrorsAndWarnings(logger, e.Message);
                // Throwing it here because ProcessErrorsAndWarnings can continue running when we only care about the first error.
                throw new InvalidEffectException(null, null, e.Message);
            }           
        }

        /// <summary>
        /// Always throws on an error line, and also when no warning was logged. It returns normally
        /// only after logging at least one warning with no error before it.
        /// </summary>
        private static void ProcessErrorsAndWarnings(IEffectLogger logger, string errorsAndWarnings)
        {
            bool hasWarnings = false;
            var errorLines = errorsAndWarnings.Split('\n');
            for (int i = 0; i < errorLines.Length; i++)
            {
                // Because the text is split on '\n', a line that still begins with
                // Environment.NewLine ends the parsed diagnostics.
                if (errorLines[i].StartsWith(Environment.NewLine))
                {
                    // We're at the end, this is the "XXX shaders compiled sucessfully" line.
                    break;
                }

                // The location is the last '(' before the first "):", so a path may hold parentheses.
                int endParenPos = errorLines[i].IndexOf("):");
                int parenPos = endParenPos == -1 ? -1 : errorLines[i].LastIndexOf('(', endParenPos);
                if (parenPos == -1 || endParenPos == -1)
                {
                    // Don't know what this is.  Don't process it?
                    continue;
                }

                // The message starts at the first 'X' after ')'. For "memory(12,5): error X3000:
                // foo", the file is "memory", lineAndColumn is "12,5" and the message is "X3000:
                // foo".
                int messagePos = errorLines[i].IndexOf('X', endParenPos);
                if (messagePos < 0)
                    throw new InvalidEffectException(null, null, errorLines[i]);

                string fileName = errorLines[i].Remove(parenPos);
                string lineAndColumn = errorLines[i].Substring(parenPos + 1, endParenPos - parenPos - 1);
                string message = errorLines[i].Substring(messagePos);

                var fi = new FileInfo(fileName);
                // Code compiled from a string is reported under the name "memory". It is shown as
                // "root".
                if (fi.Name == "memory")
                    fileName = "root";

                if (errorLines[i].Contains("warning"))
                {
                    hasWarnings = true;
                    logger.LogWarning(fileName, lineAndColumn, message, fileName);
                }
                else if (errorLines[i].Contains("error"))
                {
                    if (message.StartsWith("ID3DXEffectCompiler") || message.StartsWith("XEffectCompiler"))
                    {
                        // Messages from the effect compiler itself refer back to the first
                        // diagnostic. The text from its 'X' up to the next ';' is reported
                        // instead, when the first line has both.
                        messagePos = errorLines[0].IndexOf('X');
                        int endPos = messagePos == -1 ? -1 : errorLines[0].IndexOf(';', messagePos);
                        if (endPos != -1)
                            message = errorLines[0].Substring(messagePos, endPos - messagePos);
                    }
                    // This error may not be the first one in the file so that's why we search for it.
                    throw new InvalidEffectException(fileName, lineAndColumn, message);
                }
            }
            if (!hasWarnings)
                throw new InvalidEffectException(null, null, errorsAndWarnings);
        }
    }
}
