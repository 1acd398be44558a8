// Stand-in for SharpDX.Direct3D9's shader compiling (not served here): ShaderBytecode.Compile runs
// the shared stand-in compiler (stubs/FxCompiler) and throws SharpDX.CompilationException with its
// messages.
using System;
using System.IO;

namespace SharpDX.Direct3D9
{
    [Flags]
    public enum ShaderFlags { Debug = 1, SkipOptimization = 4 }

    public enum IncludeType { Local }

    public struct Macro
    {
        public Macro(string name, string definition)
        {
        }
    }

    public interface Include : ICallbackable
    {
        Stream Open(IncludeType type, string fileName, Stream parentStream);
        void Close(Stream stream);
    }

    /// <summary>
    /// The compile failure's result, with its description: SharpDX asks Windows for the
    /// description of a result that no registered provider describes.
    /// </summary>
    public static class ResultCode
    {
        public static readonly ResultDescriptor InvalidData = new ResultDescriptor(unchecked((int)0x88760B59), "SharpDX.Direct3D9", "D3DXERR_INVALIDDATA", "InvalidData", "Invalid data");
    }

    public class ShaderBytecode
    {
        private readonly byte[] code;

        static ShaderBytecode()
        {
            ResultDescriptor.RegisterProvider(typeof(ResultCode));
        }

        private ShaderBytecode(byte[] code)
        {
            this.code = code;
        }

        public int BufferSize { get { return code.Length; } }

        public DataStream Data { get { return DataStream.Create(code, true, false); } }

        public static ShaderBytecode Compile(string shaderSource, string profile, ShaderFlags shaderFlags, Macro[] defines, Include include)
        {
            string errors;
            string code = FxCompiler.EffectCompiler.Compile(shaderSource,
                (name, parent) => include.Open(IncludeType.Local, name, parent), stream => include.Close(stream), out errors);
            if (code == null)
                throw new CompilationException(ResultCode.InvalidData, errors);
            // Ended by a NUL, as a string buffer is, so that even empty code has a byte to copy.
            return new ShaderBytecode(System.Text.Encoding.UTF8.GetBytes(code + "\0"));
        }
    }
}
