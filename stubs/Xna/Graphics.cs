// Stand-in for XNA Framework 3.1's graphics device (Microsoft.Xna.Framework.Graphics): it keeps
// the states, textures and buffers that the project sets, draws nothing, and presents by filling
// the target window with the clear colour. It is not a renderer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum TextureFilter { None = 0, Point = 1, Linear = 2, Anisotropic = 3, PyramidalQuad = 6, GaussianQuad = 7 }

    public enum TextureAddressMode { Wrap = 1, Mirror = 2, Clamp = 3, Border = 4, MirrorOnce = 5 }

    public enum SwapEffect { Copy }

    public enum DepthFormat { Depth24Stencil8 }

    public enum BufferUsage { WriteOnly }

    public enum IndexElementSize { SixteenBits }

    public enum PrimitiveType { TriangleList }

    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public static Color Black { get { return new Color(0, 0, 0, 255); } }

        public static bool operator ==(Color a, Color b)
        {
            return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
        }

        public static bool operator !=(Color a, Color b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Color && (Color)obj == this;
        }

        public override int GetHashCode()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }
    }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float MinDepth { get; set; }
        public float MaxDepth { get; set; }

        public float AspectRatio
        {
            get { return Height != 0 ? (float)Width / Height : 0; }
        }

        public Rectangle TitleSafeArea
        {
            get { return new Rectangle(X, Y, Width, Height); }
        }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SwapEffect SwapEffect { get; set; }
    }

    public class GraphicsDeviceCapabilities
    {
        /// <summary>
        /// Always 8 in this stub; XNA reports what the device supports.
        /// </summary>
        public int MaxSimultaneousTextures { get { return GraphicsDevice.SamplerCount; } }
    }

    public class SamplerState
    {
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
        public TextureAddressMode AddressW { get; set; }
        public TextureFilter MagFilter { get; set; }
        public TextureFilter MinFilter { get; set; }
        public TextureFilter MipFilter { get; set; }
        public Color BorderColor { get; set; }
        public int MaxAnisotropy { get; set; }
        public int MaxMipLevel { get; set; }
        public float MipMapLevelOfDetailBias { get; set; }
    }

    public class SamplerStateCollection
    {
        private readonly SamplerState[] states = new SamplerState[GraphicsDevice.SamplerCount];

        internal SamplerStateCollection()
        {
            for (int i = 0; i < states.Length; i++)
                states[i] = new SamplerState { AddressU = TextureAddressMode.Wrap, AddressV = TextureAddressMode.Wrap, AddressW = TextureAddressMode.Wrap, MagFilter = TextureFilter.Point, MinFilter = TextureFilter.Point, MaxAnisotropy = 1 };
        }

        public SamplerState this[int index] { get { return states[index]; } }
    }

    public class TextureCollection
    {
        private readonly Texture[] textures = new Texture[GraphicsDevice.SamplerCount];

        public Texture this[int index]
        {
            // Only stored: nothing reads it back or samples it, while XNA binds the texture to
            // that sampler.
            set { textures[index] = value; }
        }
    }

    public class VertexStream
    {
        /// <summary>
        /// Does nothing here; XNA binds the buffer as the stream's vertex source.
        /// </summary>
        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
        {
        }
    }

    public class VertexStreamCollection
    {
        private readonly VertexStream[] streams = { new VertexStream() };

        public VertexStream this[int index] { get { return streams[index]; } }
    }

    public class GraphicsDevice
    {
        internal const int SamplerCount = 8;
        private Color clearColor;

        public GraphicsDevice(PresentationParameters presentationParameters)
        {
            PresentationParameters = presentationParameters;
            GraphicsDeviceCapabilities = new GraphicsDeviceCapabilities();
            SamplerStates = new SamplerStateCollection();
            Textures = new TextureCollection();
            Vertices = new VertexStreamCollection();
            Reset(presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight);
        }

        public PresentationParameters PresentationParameters { get; private set; }
        public GraphicsDeviceCapabilities GraphicsDeviceCapabilities { get; private set; }
        public Viewport Viewport { get; set; }
        public SamplerStateCollection SamplerStates { get; private set; }
        public TextureCollection Textures { get; private set; }
        public VertexStreamCollection Vertices { get; private set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public IndexBuffer Indices { get; set; }

        internal void Reset(int backBufferWidth, int backBufferHeight)
        {
            PresentationParameters.BackBufferWidth = backBufferWidth;
            PresentationParameters.BackBufferHeight = backBufferHeight;
            Viewport = new Viewport { Width = backBufferWidth, Height = backBufferHeight, MaxDepth = 1 };
        }

        public void Clear(Color color)
        {
            // Only records the colour for Present; XNA clears the render target at once.
            clearColor = color;
        }

        /// <summary>
        /// Draws nothing; XNA renders the primitives from the bound buffers.
        /// </summary>
        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
        {
        }

        /// <summary>
        /// Fills the window of the handle with the last clear colour.
        /// </summary>
        public void Present(Rectangle? sourceRectangle, Rectangle? destinationRectangle, IntPtr overrideWindowHandle)
        {
            // The rectangles are ignored, and a handle that is zero or not a visible Windows Forms
            // control draws nothing; XNA shows the back buffer and takes a zero handle as the
            // device's own window.
            Control target = Control.FromHandle(overrideWindowHandle);
            if (target == null || !target.Visible)
                return;
            using (System.Drawing.Graphics graphics = target.CreateGraphics())
                graphics.Clear(System.Drawing.Color.FromArgb(clearColor.A, clearColor.R, clearColor.G, clearColor.B));
        }
    }

    public class Texture : IDisposable
    {
        public string Name { get; set; }

        /// <summary>
        /// Frees nothing here; XNA releases the texture's device resource.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Texture2D : Texture
    {
        private Texture2D(int width, int height)
        {
            Width = width;
            Height = height;
            // A full mipmap chain, down to 1x1.
            LevelCount = 1;
            for (int size = Math.Max(width, height); size > 1; size >>= 1)
                LevelCount++;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int LevelCount { get; private set; }

        private static readonly Regex radianceSize = new Regex(@"^[-+](?<first>[XY])\s+(?<a>\d+)\s+[-+][XY]\s+(?<b>\d+)");

        /// <summary>
        /// Reads the image's size: from the header for the formats that System.Drawing can't read,
        /// and through System.Drawing for the others.
        /// </summary>
        public static Texture2D FromFile(GraphicsDevice graphicsDevice, string filename)
        {
            string extension = Path.GetExtension(filename).ToLowerInvariant();
            if (extension == ".dds" || extension == ".tga")
                using (BinaryReader reader = new BinaryReader(File.OpenRead(filename)))
                {
                    // DDS: the height, then the width, as 32-bit values at 12. TGA: the width, then
                    // the height, as 16-bit values at 12.
                    reader.BaseStream.Position = 12;
                    if (extension == ".tga")
                        return new Texture2D(reader.ReadUInt16(), reader.ReadUInt16());
                    int height = reader.ReadInt32();
                    return new Texture2D(reader.ReadInt32(), height);
                }
            if (extension == ".hdr" || extension == ".pfm" || extension == ".ppm")
                using (StreamReader reader = new StreamReader(filename, System.Text.Encoding.ASCII))
                {
                    // Radiance HDR: header lines, then "-Y height +X width" (or X first). PFM and
                    // PPM: the magic, the width and the height, apart by white space, with #
                    // comments.
                    List<string> tokens = new List<string>();
                    for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    {
                        if (extension == ".hdr")
                        {
                            Match size = radianceSize.Match(line);
                            if (size.Success)
                                return size.Groups["first"].Value == "X"
                                    ? new Texture2D(int.Parse(size.Groups["a"].Value), int.Parse(size.Groups["b"].Value))
                                    : new Texture2D(int.Parse(size.Groups["b"].Value), int.Parse(size.Groups["a"].Value));
                            continue;
                        }
                        tokens.AddRange(line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
                        if (tokens.Count >= 3)
                            return new Texture2D(int.Parse(tokens[1]), int.Parse(tokens[2]));
                    }
                    throw new InvalidDataException("No image size in " + filename);
                }
            // Only the size is kept; XNA's FromFile also loads the pixels into the texture.
            using (System.Drawing.Image image = System.Drawing.Image.FromFile(filename))
                return new Texture2D(image.Width, image.Height);
        }
    }

    public struct VertexElement
    {
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
        }
    }

    public class VertexBuffer
    {
        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
        {
        }

        /// <summary>
        /// Keeps nothing; XNA copies the data into the buffer.
        /// </summary>
        public void SetData<T>(T[] data) where T : struct
        {
        }
    }

    public class IndexBuffer
    {
        public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage, IndexElementSize elementSize)
        {
        }

        /// <summary>
        /// Keeps nothing; XNA copies the data into the buffer.
        /// </summary>
        public void SetData<T>(T[] data) where T : struct
        {
        }
    }

    public struct VertexPositionTexture
    {
        public static readonly VertexElement[] VertexElements = new VertexElement[2];
        public const int SizeInBytes = 20;

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
        }
    }
}
