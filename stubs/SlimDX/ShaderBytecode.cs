// Stand-in for SlimDX's D3DCompiler (not served here): ShaderBytecode.Compile runs the shared
// stand-in compiler (stubs/FxCompiler) and throws SlimDX.CompilationException with its messages.
using System;
using System.IO;

namespace SlimDX
{
    public class CompilationException : Exception
    {
        public CompilationException(string message) : base(message)
        {
        }
    }
}

namespace SlimDX.D3DCompiler
{
    [Flags]
    public enum ShaderFlags { Debug = 1, SkipOptimization = 4 }

    [Flags]
    public enum EffectFlags { None = 0 }

    public enum IncludeType { Local }

    public struct ShaderMacro
    {
        /// <summary>
        /// The name and value are dropped, and Compile also ignores the defines, profile and flags,
        /// unlike SlimDX, which passes them to the Direct3D compiler.
        /// </summary>
        public ShaderMacro(string name, string value)
        {
        }
    }

    public interface Include
    {
        void Open(IncludeType type, string fileName, Stream parentStream, out Stream stream);
        void Close(Stream stream);
    }

    public class ShaderBytecode
    {
        private ShaderBytecode(byte[] code)
        {
            Data = new MemoryStream(code, false);
        }

        public Stream Data { get; private set; }

        public static ShaderBytecode Compile(string shaderSource, string profile, ShaderFlags shaderFlags, EffectFlags effectFlags, ShaderMacro[] defines, Include include, out string compilationErrors)
        {
            string code = FxCompiler.EffectCompiler.Compile(shaderSource, (name, parent) =>
            {
                Stream stream;
                include.Open(IncludeType.Local, name, parent, out stream);
                return stream;
            }, stream => include.Close(stream), out compilationErrors);
            if (code == null)
                throw new CompilationException(compilationErrors);
            return new ShaderBytecode(System.Text.Encoding.UTF8.GetBytes(code));
        }
    }
}
