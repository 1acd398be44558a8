/*
 * Checks Effect Architect's compiler, preview manager, variable finder and HLSL folding against
 * small inline sources. Compile runs XEffectCompiler with a logger that drops warnings and copies
 * the result into a byte array, which the tests either read back as UTF-8 text or hand to
 * GraphicsResourceManager as EffectCode. The preview test builds a Game with a device manager and
 * the resource manager, then drives frames through GameSteps.Run: the first call sets the code,
 * technique, textures and sampler state, and the next call checks what the created effect and the
 * device hold. AssertFoldings takes any AbstractFoldingStrategy and is internal static, so code
 * outside this class can check a strategy against the same text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Effect_Architect;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SharpDX.Direct3D9;
using Xunit;

namespace Architect.Tests
{
    /// <summary>
    /// Effect Architect, through the classes that Window1 joins.
    /// </summary>
    public class EffectArchitectTests
    {
        /// <summary>
        /// Drops every warning, so a failed compile shows up in these tests only as a thrown
        /// InvalidEffectException.
        /// </summary>
        private class Logger : IEffectLogger
        {
            public void ClearLog() { }
            public void LogWarning(string fileName, string lineAndColumn, string message, string site) { }
        }

        private static byte[] Compile(string source, string includeRoot = null)
        {
            // As Window1.CompileEffect copies the compiled code out for the graphics manager.
            ShaderBytecode bytecode = XEffectCompiler.Compile(source, new Logger(), includeRoot);
            byte[] code = new byte[bytecode.BufferSize];
            bytecode.Data.Read(code, 0, code.Length);
            return code;
        }

        [Fact]
        public void CompileGivesCodeOrTheFirstErrorsLocation()
        {
            string defaultShader = Encoding.UTF8.GetString(Effect_Architect.Resources.DefaultShader);
            // The compiled bytes are read as UTF-8 text, so this test expects them to carry the
            // effect's source, technique name included.
            Assert.Contains("technique Default", Encoding.UTF8.GetString(Compile(defaultShader)));

            InvalidEffectException error = Assert.Throws<InvalidEffectException>(() =>
                Compile("float4 Shade() : COLOR0\n{\n    return 0;\n}\n}\n"));
            Assert.Equal("root", error.Filename);
            Assert.Equal("5,1", error.LineAndColumn);
            Assert.StartsWith("X3000", error.Message);
        }

        [Fact]
        public void IncludesResolveAgainstTheIncludeRoot()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(root);
            File.WriteAllText(Path.Combine(root, "shade.fxh"), "float4 Shade() : COLOR0 { return 1; }\n");
            string source = "#include \"shade.fxh\"\ntechnique T { pass P { PixelShader = compile ps_2_0 Shade(); } }\n";

            // The included file's body, "return 1;", is expected in the output once the include is
            // found under root.
            Assert.Contains("return 1;", Encoding.UTF8.GetString(Compile(source, root)));
            // An include that another program holds open for reading is still read.
            using (File.Open(Path.Combine(root, "shade.fxh"), FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.Contains("return 1;", Encoding.UTF8.GetString(Compile(source, root)));

            InvalidEffectException error = Assert.Throws<InvalidEffectException>(() => Compile(source, Path.Combine(root, "none")));
            Assert.Equal("1,11", error.LineAndColumn);
            Assert.Contains("X1507", error.Message);
        }

        [Fact]
        public void PreviewDrawsTheChosenTechniqueWithItsSources()
        {
            // Unbound's source names texture -1, which no slot holds; the effect must still load,
            // since the later frame reads its techniques and parameters.
            byte[] code = Compile(@"texture Texture0;
sampler Sampler0 : register(s0) = sampler_state { Texture = <Texture0>; };
float Time <string Source = ""GameTime.TotalGameTime.TotalSeconds"";>;
int ViewHeight <string Source = ""Viewport.Height"";>;
int TextureWidth <string Source = ""Texture0.Width"";>;
int Unbound <string Source = ""Texture-1.Width"";>;
float4 Shade(float2 uv : TEXCOORD0) : COLOR0 { return tex2D(Sampler0, uv) * Time; }
technique First { pass P0 { PixelShader = compile ps_2_0 Shade(); } }
technique Second { pass P0 { PixelShader = compile ps_2_0 Shade(); } }
");
            string image = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            // The 12 by 8 image gives TextureWidth 12, and the test expects the viewport height to
            // follow the loaded texture, 8, rather than the back buffer's default 600.
            using (Bitmap bitmap = new Bitmap(12, 8))
                bitmap.Save(image, ImageFormat.Png);

            Game game = new Game();
            // The constructor attaches itself to the game, so Run creates the device; the instance
            // itself isn't kept.
            new GraphicsDeviceManager(game);
            GraphicsResourceManager manager = new GraphicsResourceManager(game);
            Effect effect = null;
            manager.EffectCreated += created => effect = created;
            // Added before Run, so the game initializes it in Initialize rather than at once in
            // Add.
            game.Components.Add(manager);

            // The callback sets up on frame 0 and returns true, then checks on the next call and
            // returns false.
            GameSteps.Run(game, frame =>
            {
                if (frame == 0)
                {
                    manager.EffectCode = code;
                    manager.ActiveTechniqueName = "Second";
                    manager.LoadTexture(image, 0);
                    // A file that can't be loaded stops no frame.
                    manager.LoadTexture(image + ".missing.png", 2);
                    // Sampler 1 gets an anisotropic MinFilter here, and the device's sampler 1 is
                    // expected to hold it on the next frame.
                    SamplerStateBlock block = manager.GetSamplerStatePS(1);
                    block.MinFilter = TextureFilter.Anisotropic;
                    manager.SetSamplerStatePS(block, 1);
                    return true;
                }

                Assert.Equal(new[] { "First", "Second" }, effect.Techniques.Select(t => t.Name));
                Assert.Equal("Second", effect.CurrentTechnique.Name);
                // Time is bound to the total game time in seconds, which is past zero by the
                // second frame.
                Assert.True(effect.Parameters["Time"].GetValueSingle() > 0);
                Assert.Equal(8, effect.Parameters["ViewHeight"].GetValueInt32());
                Assert.Equal(12, effect.Parameters["TextureWidth"].GetValueInt32());
                Assert.Equal(TextureFilter.Anisotropic, game.GraphicsDevice.SamplerStates[1].MinFilter);
                return false;
            });
        }

        [Fact]
        public void TweakerFindsScalarDeclarationsWithTheirValues()
        {
            // A statement such as "return Gain;" declares nothing.
            string source = "int Count = 5;\nfloat Gain = 0.5f;\nbool Enabled = true;\nfloat2 Offset = 0;\nfloat4 Shade() : COLOR0 { return Gain; }\n";
            List<Match> matches = Effect_Architect.RegexHelper.GetVariables(source).Cast<Match>().ToList();

            Assert.Equal(new[] { "int", "float", "bool", "float" }, matches.Select(m => m.Groups["Type"].Value));
            Assert.Equal(new[] { "5", "0.5f", "true", "0" }, matches.Select(m => m.Groups["Value"].Value));
            // The Value group's index is its offset in the source text, here where "0.5f" begins.
            Assert.Equal(source.IndexOf("0.5f"), matches[1].Groups["Value"].Index);
            // Offset is declared as float2, so its Columns group holds "2" while the other three
            // have no vector size.
            Assert.Equal("2", matches[3].Groups["Columns"].Value);
        }

        [Fact]
        public void FoldingCoversMultiLineBlocksAndCommentRunsInStartOrder()
        {
            AssertFoldings(new Effect_Architect.HLSLFoldingStrategy());
        }

        /// <summary>
        /// A comment run and two nested multi-line blocks fold, outer first; a one-line {} does not.
        /// </summary>
        internal static void AssertFoldings(AbstractFoldingStrategy strategy)
        {
            // Traced offsets: the comment run spans 0 to 10, through the newline after "// b";
            // each block fold runs from just after its opening brace to its closing brace, 23 to
            // 47 for the technique and 40 to 45 for the pass; "void Empty() {}" stays on one line
            // and makes no fold.
            string text = "// a\n// b\ntechnique T\n{\n    pass P\n    {\n    }\n}\nvoid Empty() {}\n";
            int firstErrorOffset;
            var foldings = strategy.CreateNewFoldings(new TextDocument { Text = text }, out firstErrorOffset);

            // No error is expected, which the strategy reports as -1.
            Assert.Equal(-1, firstErrorOffset);
            Assert.Equal(new[] { Tuple.Create(0, 10), Tuple.Create(23, 47), Tuple.Create(40, 45) },
                foldings.Select(f => Tuple.Create(f.StartOffset, f.EndOffset)));
        }
    }
}
