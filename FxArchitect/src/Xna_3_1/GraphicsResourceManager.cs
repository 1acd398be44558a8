/*
 * Renders a full-screen textured quad through an effect whose bytecode, textures and sampler
 * states are handed in from other threads but applied on the drawing thread. Callers queue effect
 * code, a technique name and texture file paths under per-resource locks. Each Draw compiles
 * pending code, loads pending textures, applies sampler states, binds textures to their stages,
 * then runs every pass of the current technique over a shared quad. Before drawing, parameters
 * carrying a string Source annotation are filled from mouse, game time, viewport or texture
 * values, then the UpdateEffect callback runs. LoadContent must run first, because it sizes the
 * per-stage arrays.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FxArchitect.Xna_3_1
{
    /// <summary>
    /// Keeps one texture and one sampler state per pixel-shader stage, indexed by stage number, and
    /// a single effect that is replaced whenever new code arrives.
    /// </summary>
    public class GraphicsResourceManager : DrawableGameComponent
    {
        #region static resources
        /// <summary>
        /// Shared by every instance and built once, by the first Draw call of any instance, using
        /// that instance's device.
        /// </summary>
        static VertexDeclaration m_vertexDecl = null;
        static VertexBuffer m_vertexBuffer = null;
        static IndexBuffer m_indexBuffer = null;
        #endregion

        #region instance resources
        /// <summary>
        /// Guards the texture slots, the queued paths and the pending-load counter between
        /// LoadTexture callers and Draw.
        /// </summary>
        object m_textureLock = new object();
        /// <summary>
        /// Slot i is bound to device texture stage i on every Draw; null slots are bound too, which
        /// clears that stage.
        /// </summary>
        Texture2D[] m_textures;
        /// <summary>
        /// Paths queued by LoadTexture, consumed and reset to null by the next Draw.
        /// </summary>
        string[] m_textureToLoad;
        /// <summary>
        /// Raised by each LoadTexture call and lowered once per slot loaded; Draw only scans the
        /// slots while it is above zero.
        /// </summary>
        int m_pendingTextureLoads = 0;

        /// <summary>
        /// Guards the sampler state blocks, which Draw applies to every stage each frame.
        /// </summary>
        object m_samplerStateLock = new object();
        SamplerStateBlock[] m_psSamplerStates;

        /// <summary>
        /// Guards the queued effect code, the technique name and the swap of the compiled effect.
        /// </summary>
        object m_effectLock = new object();
        /// <summary>
        /// Only Draw creates, replaces and disposes this effect.
        /// </summary>
        Effect m_effect = null;
        byte[] m_effectCode = null;
        string m_activeTechniqueName = null;
        #endregion

        /// <summary>
        /// Equals the device's simultaneous-texture count once LoadContent has run; before that the
        /// array is null.
        /// </summary>
        public int SamplerStateCount
        {
            get { return m_psSamplerStates.Length; }
        }

        /// <summary>
        /// Written from any thread; Draw reads it each frame to pick the technique.
        /// </summary>
        public string ActiveTechniqueName
        {
            get
            {
                lock (m_effectLock)
                    return m_activeTechniqueName;
            }
            set
            {
                lock (m_effectLock)
                    m_activeTechniqueName = value;
            }
        }

        /// <summary>
        /// Assigning bytecode queues it for compilation on the next Draw, which then sets it back
        /// to null.
        /// </summary>
        public byte[] EffectCode
        {
            get
            {
                lock (m_effectLock)
                    return m_effectCode;
            }
            set
            {
                lock (m_effectLock)
                    m_effectCode = value;
            }
        }

        /// <summary>
        /// Called on the drawing thread, while the effect lock is held, right after a newly
        /// compiled effect replaces the old one. The no-op default lets Draw call it without a null
        /// check.
        /// </summary>
        public Action<Effect> EffectCreated = (a) => { };
        /// <summary>
        /// Called every frame after the annotation-driven parameters are set and before the passes
        /// run, so values it writes win over those.
        /// </summary>
        public Action<GameTime, Effect> UpdateEffect = (a, b) => { };

        public GraphicsResourceManager(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Sizes the sampler, texture and path arrays to the device's stage count, keeping existing
        /// entries when that count changes.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();

            // For example, a device reporting 8 stages gives slots 0 to 7 for textures, paths and
            // sampler states.
            int maxPS = GraphicsDevice.GraphicsDeviceCapabilities.MaxSimultaneousTextures;
            // Runs only on the first load or when the stage count differs from the current array
            // length, so a repeated LoadContent keeps the caller's sampler settings.
            if (m_psSamplerStates == null || m_psSamplerStates.Length != maxPS)
            {
                int prevSamplerCount = 0;
                if (m_psSamplerStates == null)
                {
                    m_psSamplerStates = new SamplerStateBlock[maxPS];
                    m_textures = new Texture2D[maxPS];
                    m_textureToLoad = new string[maxPS];
                }
                else
                {
                    // Remembers the old length so that only slots added by the resize get default
                    // states below.
                    prevSamplerCount = m_textureToLoad.Length;
                    Array.Resize(ref m_psSamplerStates, maxPS);
                    Array.Resize(ref m_textureToLoad, maxPS);
                    Array.Resize(ref m_textures, maxPS);
                }

                // Example: growing from 8 to 16 stages initializes slots 8 to 15; shrinking to 4
                // initializes none and truncates all three arrays.
                if (maxPS > prevSamplerCount)
                {
                    for (int i = prevSamplerCount; i < m_psSamplerStates.Length; ++i)
                    {
                        // New stages default to clamped addressing on all three axes with linear
                        // magnification and minification.
                        m_psSamplerStates[i].AddressU = TextureAddressMode.Clamp;
                        m_psSamplerStates[i].AddressV = TextureAddressMode.Clamp;
                        m_psSamplerStates[i].AddressW = TextureAddressMode.Clamp;
                        m_psSamplerStates[i].MagFilter = TextureFilter.Linear;
                        m_psSamplerStates[i].MinFilter = TextureFilter.Linear;
                    }
                }
            }
        }

        /// <summary>
        /// Copies values from a parameter of one effect into the matching parameter of another,
        /// recursing through structures and elements.
        /// </summary>
        void TransferParameter(EffectParameter prev, EffectParameter next)
        {
            // Structure members are matched by name; a member missing from the target is skipped.
            if (prev.ParameterClass == EffectParameterClass.Struct && next.ParameterClass == EffectParameterClass.Struct)
            {
                foreach (var s in prev.StructureMembers)
                {
                    // The name indexer gives null for an unknown member, which the next check
                    // relies on.
                    var n = next.StructureMembers[s.Name];
                    if (n != null)
                        TransferParameter(s, n);
                }
            }
            else if ((prev.ParameterClass == EffectParameterClass.Scalar || prev.ParameterClass == EffectParameterClass.Vector
                || prev.ParameterClass == EffectParameterClass.MatrixRows || prev.ParameterClass == EffectParameterClass.MatrixColumns) &&
                (next.ParameterClass == EffectParameterClass.Scalar || next.ParameterClass == EffectParameterClass.Vector
                || next.ParameterClass == EffectParameterClass.MatrixRows || next.ParameterClass == EffectParameterClass.MatrixColumns))
            {
                // Walks only as many elements as the shorter parameter has; for example, 4 against
                // 3 copies the first 3. A pair of unrelated classes, such as a structure against a
                // scalar, copies nothing.
                for (int i = 0; i < prev.Elements.Count && i < next.Elements.Count; ++i)
                {
                    if (prev.Elements[i].ParameterClass == EffectParameterClass.Scalar &&
                        next.Elements[i].ParameterClass == EffectParameterClass.Scalar)
                    {
                        // Only bool, int and float scalars are copied; scalar elements of any
                        // other type are left unchanged.
                        if (prev.Elements[i].ParameterType == EffectParameterType.Bool)
                        {
                            bool value = prev.Elements[i].GetValueBoolean();
                            next.Elements[i].SetValue(value);
                        }
                        else if (prev.Elements[i].ParameterType == EffectParameterType.Int32)
                        {
                            int value = prev.Elements[i].GetValueInt32();
                            next.Elements[i].SetValue(value);
                        }
                        else if (prev.Elements[i].ParameterType == EffectParameterType.Single)
                        {
                            float value = prev.Elements[i].GetValueSingle();
                            next.Elements[i].SetValue(value);
                        }
                    }
                    else
                    {
                        // Elements that are not both scalars, such as matrix rows, are descended
                        // into recursively.
                        TransferParameter(prev.Elements[i], next.Elements[i]);
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // The quad buffers are static, so this runs once for all instances, on the first frame
            // drawn.
            if (m_vertexDecl == null)
            {
                // Covers clip space from -1 to 1 at depth 0.5, with texture coordinate (0,0) at
                // the top-left corner and (1,1) at the bottom-right.
                VertexPositionTexture[] surfaceVertices = new VertexPositionTexture[4]{
                    new VertexPositionTexture(new Vector3(-1, 1, .5f), new Vector2(0, 0)),
                    new VertexPositionTexture(new Vector3( 1, 1, .5f), new Vector2(1, 0)),
                    new VertexPositionTexture(new Vector3( 1,-1, .5f), new Vector2(1, 1)),
                    new VertexPositionTexture(new Vector3(-1,-1, .5f), new Vector2(0, 1)),
                    };
                // Two triangles, 0-1-2 and 0-2-3, share the diagonal from vertex 0 to vertex 2.
                ushort[] surfaceIndices = new ushort[6] { 0, 1, 2, 0, 2, 3 };
                m_vertexDecl = new VertexDeclaration(GraphicsDevice, VertexPositionTexture.VertexElements);
                m_vertexBuffer = new VertexBuffer(GraphicsDevice, VertexPositionTexture.SizeInBytes * surfaceVertices.Length, BufferUsage.WriteOnly);
                m_vertexBuffer.SetData<VertexPositionTexture>(surfaceVertices);
                // Sixteen-bit indices take 2 bytes each, so the buffer holds 6 indices in 12
                // bytes.
                m_indexBuffer = new IndexBuffer(GraphicsDevice, 2 * surfaceIndices.Length, BufferUsage.WriteOnly, IndexElementSize.SixteenBits);
                m_indexBuffer.SetData<ushort>(surfaceIndices);
            }

            // Code handed over through EffectCode is compiled here, on the drawing thread. It is
            // cleared afterwards, even when the device rejects it, so each assignment builds at
            // most one effect. The previous effect is disposed only once the new one exists.
            lock (m_effectLock)
            {
                if (m_effectCode != null)
                {
                    Effect effect = null;
                    try
                    {
                        // A compile or creation failure throws; it is caught and leaves effect
                        // null, so the current effect stays active.
                        effect = new Effect(GraphicsDevice, m_effectCode, CompilerOptions.None, null);
                    }
                    catch { }
                    m_effectCode = null;
                    if (effect != null)
                    {
                        // The outgoing effect is disposed while the lock is held, so no caller
                        // sees it half replaced.
                        if (m_effect != null)
                        {
                            m_effect.Dispose();
                            m_effect = null;
                        }
                        m_effect = effect;
                        EffectCreated(m_effect);
                    }
                }
            }

            // The counter is checked before taking the lock so frames with nothing queued skip the
            // slot scan.
            if (m_pendingTextureLoads > 0)
            {
                lock (m_textureLock)
                {
                    for (int i = 0; i < m_textures.Length; ++i)
                    {
                        if (!string.IsNullOrEmpty(m_textureToLoad[i]))
                        {
                            if (m_textures[i] != null)
                            {
                                m_textures[i].Dispose();
                                m_textures[i] = null;
                            }

                            // A file that can't be loaded leaves the slot empty. The file path is
                            // kept as the texture's name.
                            try
                            {
                                m_textures[i] = Texture2D.FromFile(GraphicsDevice, m_textureToLoad[i]);
                                m_textures[i].Name = m_textureToLoad[i];
                            }
                            catch { }
                            --m_pendingTextureLoads;
                        }

                        // Every path is cleared, including empty strings, so a queued path is
                        // attempted only once.
                        m_textureToLoad[i] = null;
                    }
                }
            }

            lock (m_samplerStateLock)
            {
                // Each block is applied to the stage matching its index on every frame, so changes
                // from SetSamplerStatePS take effect on the next Draw.
                for (int i = 0; i < m_psSamplerStates.Length; ++i)
                    m_psSamplerStates[i].ApplyState(GraphicsDevice, i);
            }

            lock (m_textureLock)
            {
                bool viewportSet = false;
                for (int i = 0; i < m_textures.Length; ++i)
                {
                    // The viewport takes the size of the lowest-numbered loaded texture; for
                    // example, with slot 0 empty and a 512x256 texture in slot 1, the viewport
                    // becomes 512 by 256.
                    if (!viewportSet && m_textures[i] != null)
                    {
                        Viewport vp = GraphicsDevice.Viewport;
                        vp.Width = m_textures[i].Width;
                        vp.Height = m_textures[i].Height;
                        GraphicsDevice.Viewport = vp;
                        viewportSet = true;
                    }
                    // Assigning every stage, null included, keeps stages in step with the slots.
                    GraphicsDevice.Textures[i] = m_textures[i];
                }
            }

            GraphicsDevice.VertexDeclaration = m_vertexDecl;
            // Stream 0 reads the shared quad with a stride of one position-texture vertex.
            GraphicsDevice.Vertices[0].SetSource(m_vertexBuffer, 0, VertexPositionTexture.SizeInBytes);
            GraphicsDevice.Indices = m_indexBuffer;

            if (m_effect != null)
            {
                // The technique chosen by name is drawn; a null or unknown name keeps the current one.
                string techniqueName = ActiveTechniqueName;
                if (techniqueName != null && m_effect.Techniques[techniqueName] != null)
                    m_effect.CurrentTechnique = m_effect.Techniques[techniqueName];

                OnUpdateEffect(gameTime);

                //Set vars and do stuff
                try
                {
                    // Exceptions from Begin, the passes or the draw call are swallowed, so a
                    // failing effect skips this frame instead of stopping the game loop.
                    m_effect.Begin();
                    foreach (EffectPass pass in m_effect.CurrentTechnique.Passes)
                    {
                        pass.Begin();

                        // Draws the 4 vertices as 2 triangles, starting at index 0 with no
                        // base-vertex offset.
                        GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 4, 0, 2);

                        pass.End();
                    }
                    m_effect.End();
                }
                catch
                {
                }
            }

            // Runs after the quad, so components drawn by the base class come on top of it.
            base.Draw(gameTime);
        }

        /// <summary>
        /// Reads the viewport once, after Draw has sized it to the first texture, so mouse
        /// positions are relative to that size.
        /// </summary>
        void OnUpdateEffect(GameTime gameTime)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            foreach (var parameter in m_effect.Parameters)
            {
                foreach (var annotation in parameter.Annotations)
                {
                    // Only string annotations named Source, in any letter case, are read; other
                    // annotations are skipped.
                    if (!annotation.Name.Equals("Source", StringComparison.CurrentCultureIgnoreCase) || annotation.ParameterType != EffectParameterType.String)
                        continue;

                    string sourceEntryPoint = annotation.GetValueString();
                    // The value names a source as dot-separated parts, such as Mouse.Position or
                    // GameTime.TotalTime.TotalSeconds.
                    string[] sourceEntryParts = sourceEntryPoint.Split('.');
                    if (sourceEntryParts == null || sourceEntryParts.Length <= 0)
                        continue;

                    if (sourceEntryParts[0].Equals("Mouse", StringComparison.CurrentCultureIgnoreCase) && sourceEntryParts.Length >= 2)
                    {
                        MouseState mouse = Mouse.GetState();
                        // Position is normalized and clamped to 0..1; a mouse at (400, 300) over
                        // an 800 by 600 viewport gives (0.5, 0.5), and a point left of or above
                        // the viewport clamps to 0.
                        if (sourceEntryParts[1].Equals("Position", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(Vector2.Clamp(new Vector2((float)mouse.X / (float)viewport.Width, (float)mouse.Y / (float)viewport.Height), Vector2.Zero, Vector2.One));
                        else if (sourceEntryParts[1].Equals("Location", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(new Vector2(mouse.X, mouse.Y));
                        else if (sourceEntryParts[1].Equals("Scroll", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(mouse.ScrollWheelValue);
                        else if (sourceEntryParts[1].Equals("LeftButton", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(mouse.LeftButton == ButtonState.Pressed);
                        else if (sourceEntryParts[1].Equals("MiddleButton", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(mouse.MiddleButton == ButtonState.Pressed);
                        else if (sourceEntryParts[1].Equals("RightButton", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(mouse.RightButton == ButtonState.Pressed);
                        else if (sourceEntryParts[1].Equals("XButton1", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(mouse.XButton1 == ButtonState.Pressed);
                        else if (sourceEntryParts[1].Equals("XButton2", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(mouse.XButton2 == ButtonState.Pressed);
                    }
                    else if (sourceEntryParts[0].Equals("GameTime", StringComparison.CurrentCultureIgnoreCase) && sourceEntryParts.Length >= 3)
                    {
                        // A second part naming neither elapsed nor total time leaves this at zero,
                        // so every field read below is zero.
                        TimeSpan time = TimeSpan.Zero;
                        if (sourceEntryParts[1].Equals("ElapsedGameTime", StringComparison.CurrentCultureIgnoreCase) ||
                            sourceEntryParts[1].Equals("ElapsedTime", StringComparison.CurrentCultureIgnoreCase))
                            time = gameTime.ElapsedGameTime;
                        else if (sourceEntryParts[1].Equals("TotalGameTime", StringComparison.CurrentCultureIgnoreCase) ||
                            sourceEntryParts[1].Equals("TotalTime", StringComparison.CurrentCultureIgnoreCase))
                            time = gameTime.TotalGameTime;

                        // Component fields are written as ints and totals as floats; for a total
                        // time of 90.5 seconds, Minutes gives 1, Seconds gives 30, Milliseconds
                        // gives 500 and TotalSeconds gives 90.5.
                        if (sourceEntryParts[2].Equals("Days", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(time.Days);
                        else if (sourceEntryParts[2].Equals("Hours", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(time.Hours);
                        else if (sourceEntryParts[2].Equals("Minutes", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(time.Minutes);
                        else if (sourceEntryParts[2].Equals("Seconds", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(time.Seconds);
                        else if (sourceEntryParts[2].Equals("Milliseconds", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(time.Milliseconds);
                        else if (sourceEntryParts[2].Equals("Ticks", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue((float)time.Ticks);
                        else if (sourceEntryParts[2].Equals("TotalDays", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue((float)time.TotalDays);
                        else if (sourceEntryParts[2].Equals("TotalHours", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue((float)time.TotalHours);
                        else if (sourceEntryParts[2].Equals("TotalMinutes", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue((float)time.TotalMinutes);
                        else if (sourceEntryParts[2].Equals("TotalSeconds", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue((float)time.TotalSeconds);
                        else if (sourceEntryParts[2].Equals("TotalMilliseconds", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue((float)time.TotalMilliseconds);
                        // Leaves this parameter's remaining annotations unread; the Mouse branch
                        // has no such break, so later Source annotations on the same parameter are
                        // still read.
                        break;
                    }
                    else if (sourceEntryParts[0].Equals("Viewport", StringComparison.CurrentCultureIgnoreCase) && sourceEntryParts.Length >= 2)
                    {
                        // Each viewport field is written with its own type: ints for position and
                        // size, floats for depth and aspect ratio.
                        if (sourceEntryParts[1].Equals("X", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(viewport.X);
                        else if (sourceEntryParts[1].Equals("Y", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(viewport.Y);
                        else if (sourceEntryParts[1].Equals("Width", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(viewport.Width);
                        else if (sourceEntryParts[1].Equals("Height", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(viewport.Height);
                        else if (sourceEntryParts[1].Equals("MinDepth", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(viewport.MinDepth);
                        else if (sourceEntryParts[1].Equals("MaxDepth", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(viewport.MaxDepth);
                        else if (sourceEntryParts[1].Equals("AspectRatio", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(viewport.AspectRatio);
                        else if (sourceEntryParts[1].Equals("TitleSafeArea", StringComparison.CurrentCultureIgnoreCase))
                            parameter.SetValue(new Vector4(viewport.TitleSafeArea.X, viewport.TitleSafeArea.Y, viewport.TitleSafeArea.Width, viewport.TitleSafeArea.Height));
                        // TitleSafeArea packs the rectangle as x, y, width and height.
                        break;
                    }
                    else if (sourceEntryParts[0].StartsWith("Texture", StringComparison.CurrentCultureIgnoreCase) && sourceEntryParts.Length >= 2)
                    {
                        // A bare Texture prefix means slot 0.
                        int i = 0;
                        // The digits after the seven letters of Texture choose the slot, so
                        // Texture3 reads slot 3; an unparseable suffix makes TryParse set i to 0,
                        // so slot 0 is read.
                        if (sourceEntryParts[0].Length > 7)
                            int.TryParse(sourceEntryParts[0].Substring(7, sourceEntryParts[0].Length - 7), out i);
                        // An index outside the stage range or an empty slot leaves the parameter
                        // unchanged.
                        if (i >= 0 && i < m_psSamplerStates.Length && m_textures[i] != null)
                        {
                            // Size must match exactly, while the remaining names match by suffix,
                            // so any second part ending in Width also matches.
                            if (sourceEntryParts[1].Equals("Size", StringComparison.CurrentCultureIgnoreCase))
                                parameter.SetValue(new Vector2(m_textures[i].Width, m_textures[i].Height));
                            else if (sourceEntryParts[1].EndsWith("Width", StringComparison.CurrentCultureIgnoreCase))
                                parameter.SetValue(m_textures[i].Width);
                            else if (sourceEntryParts[1].EndsWith("Height", StringComparison.CurrentCultureIgnoreCase))
                                parameter.SetValue(m_textures[i].Height);
                            else if (sourceEntryParts[1].EndsWith("LevelCount", StringComparison.CurrentCultureIgnoreCase))
                                parameter.SetValue(m_textures[i].LevelCount);
                        }
                        // As with the other sources, the parameter's remaining annotations are not
                        // read.
                        break;
                    }
                }
            }

            // Runs after the annotations, so the callback can override any value they set.
            UpdateEffect(gameTime, m_effect);
        }
        
        /// <summary>
        /// Only queues the path; the file is read on the next Draw on the drawing thread, which
        /// replaces and disposes any texture already in the slot. Index must be within
        /// SamplerStateCount, and LoadContent must have run first.
        /// </summary>
        public void LoadTexture(string filename, int index)
        {
            lock (m_textureLock)
            {
                m_textureToLoad[index] = filename;
                ++m_pendingTextureLoads;
            }
        }

        /// <summary>
        /// Returns the texture currently in the slot, or null if none is loaded; a later load into
        /// that slot disposes this object.
        /// </summary>
        public Texture2D GetTexturePS(int index)
        {
            lock (m_textureLock)
                return m_textures[index];
        }

        /// <summary>
        /// Reads the block under the same lock Draw uses while applying states.
        /// </summary>
        public SamplerStateBlock GetSamplerStatePS(int index)
        {
            lock (m_samplerStateLock)
                return m_psSamplerStates[index];
        }

        /// <summary>
        /// The new state is applied to that stage on the next Draw.
        /// </summary>
        public void SetSamplerStatePS(SamplerStateBlock samplerState, int index)
        {
            lock (m_samplerStateLock)
                m_psSamplerStates[index] = samplerState;
        }
    }
}
