/*
 * Tests for FxArchitect's effect preview, game window, folding and variable search. The first test
 * compiles the default shader with an extra technique, hands the bytes to a
 * GraphicsResourceManager, and checks across frames that the chosen technique is applied and kept.
 * The second test checks that a WpfGame built on a control draws at that control's size while its
 * own form stays hidden. The last two tests check folding and the declaration regex on fixed
 * input. The game tests advance one frame per GameSteps step.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FxArchitect;
using FxArchitect.Xna_3_1;
using Effect = Microsoft.Xna.Framework.Graphics.Effect;
using SlimDX.D3DCompiler;
using Xunit;

namespace Architect.Tests
{
    /// <summary>
    /// FxArchitect and its FxArchitect.Xna_3_1 preview surface, through the classes that FxInfo
    /// and RenderSurface join.
    /// </summary>
    public class FxArchitectTests
    {
        [Fact]
        public void PreviewDrawsTheChosenTechnique()
        {
            // As FxInfo.CompileEffect compiles and copies out the code.
            string errors;
            // Compiled as an fx_2_0 effect with debug flags; the appended technique gives the
            // effect two techniques to choose between.
            ShaderBytecode bytecode = ShaderBytecode.Compile(Encoding.UTF8.GetString(FxArchitect.FxResources.DefaultShader)
                + "technique Second { pass P0 { PixelShader = compile ps_2_0 PixelShaderFunction(); } }\n"
                // Sources with no such slot or part are left as they are.
                + "int Unbound <string Source = \"Texture-1.Width\";>;\nfloat2 Pointer <string Source = \"Mouse\";>;\n",
                "fx_2_0", ShaderFlags.Debug, EffectFlags.None, null, null, out errors);
            byte[] code = new byte[bytecode.Data.Length];
            // The compiled stream is copied into an array of its full length because the manager
            // takes the code as bytes.
            bytecode.Data.Read(code, 0, code.Length);

            WpfGame game = new WpfGame();
            GraphicsResourceManager manager = new GraphicsResourceManager(game);
            Effect effect = null;
            // The handler keeps the created effect so later frames can inspect it.
            manager.EffectCreated += created => effect = created;
            game.Components.Add(manager);

            // Frame 0 sets the code and technique, frame 1 checks them, and frame 2 checks the
            // result of an unknown name; returning false then exits the game.
            GameSteps.Run(game, frame =>
            {
                switch (frame)
                {
                    case 0:
                        manager.EffectCode = code;
                        manager.ActiveTechniqueName = "Second";
                        // A file that can't be loaded stops no frame.
                        manager.LoadTexture(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png"), 0);
                        return true;
                    case 1:
                        Assert.Equal(new[] { "Default", "Second" }, effect.Techniques.Select(t => t.Name));
                        Assert.Equal("Second", effect.CurrentTechnique.Name);
                        // An unknown technique name is expected to leave "Second" current, which
                        // the next frame asserts.
                        manager.ActiveTechniqueName = "Missing";
                        return true;
                    default:
                        Assert.Equal("Second", effect.CurrentTechnique.Name);
                        return false;
                }
            });
        }

        [Fact]
        public void WpfGamePresentsIntoItsTargetControl()
        {
            using (Form form = new Form { ClientSize = new Size(300, 200) })
            {
                Control control = new Control { Bounds = new System.Drawing.Rectangle(10, 10, 160, 120), BackColor = Color.White };
                form.Controls.Add(control);
                form.Show();

                WpfGame game = new WpfGame(control);
                // The game's own window is taken as a Form so the test can assert it stays hidden
                // while drawing goes to the control.
                Form gameForm = (Form)Control.FromHandle(game.Window.Handle);
                GameSteps.Run(game, frame =>
                {
                    // The first five frames pass unchecked so drawing and presenting have happened
                    // before the screen is sampled.
                    if (frame < 5)
                        return true;

                    Assert.Equal(160, game.GraphicsDevice.Viewport.Width);
                    Assert.Equal(120, game.GraphicsDevice.Viewport.Height);
                    Assert.False(gameForm.Visible);
                    using (Bitmap pixel = new Bitmap(1, 1))
                    {
                        using (Graphics graphics = Graphics.FromImage(pixel))
                            graphics.CopyFromScreen(control.PointToScreen(new System.Drawing.Point(80, 60)), System.Drawing.Point.Empty, new Size(1, 1));
                        // The point (80, 60) is the centre of the 160 by 120 control, so black
                        // there rather than the white back colour shows the game drew into it.
                        Assert.Equal(Color.Black.ToArgb(), pixel.GetPixel(0, 0).ToArgb());
                    }
                    return false;
                });
            }
        }

        [Fact]
        public void FoldingUsesTheScopeGroupsResource()
        {
            EffectArchitectTests.AssertFoldings(new FxArchitect.HLSLFoldingStrategy());
        }

        [Fact]
        public void FindVariablesGivesOneMatchEachDeclarationLine()
        {
            // The blank line between declarations must not yield a match, so exactly three are
            // expected.
            var variables = FxArchitect.RegexHelper.FindVariables("float4x4 World;\nfloat Time : TIME = 0;\n\ntexture Texture0;\n");

            // Matches are trimmed, so only the declaration text is compared, not whitespace at its
            // edges.
            Assert.Equal(new[] { "float4x4 World;", "float Time : TIME = 0;", "texture Texture0;" }, variables.Select(m => m.Value.Trim()));
        }
    }
}
