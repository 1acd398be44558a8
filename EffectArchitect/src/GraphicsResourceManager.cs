/*
 * Renders a full-screen quad through a user-supplied compiled effect, binding one texture and one
 * sampler state per device sampler slot. Callers hand over effect bytes, a technique name, texture
 * file paths and sampler states through setters guarded by three locks. Draw picks these up each
 * frame in order: it builds the pending Effect, loads pending texture files, applies sampler
 * states and textures, and sizes the viewport to the first texture. It then fills parameters named
 * by Source annotations, runs the UpdateEffect delegate and draws every pass of the current
 * technique. LoadContent must run before Draw or any per-slot accessor, because it allocates the
 * per-slot arrays.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effect_Architect
{
    class GraphicsResourceManager : DrawableGameComponent
    {
        /// <summary>
        /// Valid only after LoadContent has allocated the array; the value equals the device's
        /// MaxSimultaneousTextures, which is the bound for every index passed to the per-slot
        /// methods.
        /// </summary>
        public int SamplerStateCount
        {
            get { return m_psSamplerStates.Length; }
        }

        /// <summary>
        /// Read by Draw once per frame; a null name, or a name the current effect does not define,
        /// leaves the effect's current technique unchanged.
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
        /// Setting this queues compiled effect bytes; the next Draw consumes them and resets the
        /// field to null whether or not an Effect could be built, so the getter returns null once
        /// the code has been taken.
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
        /// One texture per sampler slot, indexed like the device's texture registers; this array,
        /// m_textureToLoad and m_psSamplerStates always have the same length.
        /// </summary>
        Texture2D[] m_textures;
        /// <summary>
        /// Pending file path per slot; null or empty means no load is requested for that slot.
        /// </summary>
        string[] m_textureToLoad;
        /// <summary>
        /// Raised by LoadTexture and lowered by Draw once per slot it loads; Draw skips the whole
        /// loading pass while this is zero.
        /// </summary>
        int m_pendingTextureLoads;
        /// <summary>
        /// Guards m_textures, m_textureToLoad and m_pendingTextureLoads.
        /// </summary>
        object m_textureLock = new object();

        /// <summary>
        /// Per-slot sampler settings, applied to the device at the matching sampler index on every
        /// Draw.
        /// </summary>
        SamplerStateBlock[] m_psSamplerStates;
        object m_samplerStateLock = new object();

        /// <summary>
        /// Quad geometry, rebuilt on each LoadContent call.
        /// </summary>
        VertexDeclaration m_vertexDecl;
        VertexBuffer m_vertexBuffer;
        IndexBuffer m_indexBuffer;

        /// <summary>
        /// Owned by this component: it is replaced only when new code yields an Effect, and the old
        /// one is disposed at that point.
        /// </summary>
        Effect m_effect;
        byte[] m_effectCode;
        string m_activeTechniqueName;
        object m_effectLock = new object();

        /// <summary>
        /// Raised from Draw while m_effectLock is held, right after a new effect is installed; the
        /// empty default lets Draw invoke it without a subscriber check.
        /// </summary>
        public Action<Effect> EffectCreated = delegate(Effect a) { };

        // Effect parameters beyond the Source annotations are updated
        // by the user through the UpdateEffect delegate
        public Action<GameTime, Effect> UpdateEffect = delegate(GameTime a, Effect b) { };

        /// <summary>
        /// Nothing is allocated here; the per-slot arrays and buffers wait for LoadContent, which
        /// needs the graphics device.
        /// </summary>
        public GraphicsResourceManager(Game game)
            : base(game)
        {

        }

        /// <summary>
        /// Can run more than once: existing per-slot arrays are resized instead of recreated, so
        /// loaded textures and sampler settings survive, while the quad buffers are built anew on
        /// every call.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();

            int maxTextures = GraphicsDevice.GraphicsDeviceCapabilities.MaxSimultaneousTextures;
            
            // If sampler states need to be initialized
            if (m_psSamplerStates == null || m_psSamplerStates.Length != maxTextures)
            {
                // Marks where the default sampler settings start; only slots that did not exist
                // before get them, so user-set states in the old slots are kept.
                int currentLength = 0;

                // If new SamplerStateBlockss need to be created
                if (m_psSamplerStates == null)
                {
                    m_psSamplerStates = new SamplerStateBlock[maxTextures];
                    m_textures = new Texture2D[maxTextures];
                    m_textureToLoad = new string[maxTextures];
                }
                else
                {
                    // All three arrays share one length, so this gives the old slot count; growing
                    // from 8 to 16 slots, for example, sets defaults on slots 8 through 15.
                    currentLength = m_textureToLoad.Length;

                    // The texture arrays have the same length, so we'll use just one
                    // to decide if we need to resize all of the arrays
                    Array.Resize(ref m_psSamplerStates, maxTextures);
                    Array.Resize(ref m_textureToLoad, maxTextures);
                    Array.Resize(ref m_textures, maxTextures);
                }

                // Set the default addressing for the newly added samplers
                if (maxTextures > currentLength)
                {
                    for (int i = currentLength; i < m_psSamplerStates.Length; ++i)
                    {
                        m_psSamplerStates[i].AddressU = TextureAddressMode.Clamp;
                        m_psSamplerStates[i].AddressV = TextureAddressMode.Clamp;
                        m_psSamplerStates[i].AddressW = TextureAddressMode.Clamp;
                        m_psSamplerStates[i].MagFilter = TextureFilter.Linear;
                        m_psSamplerStates[i].MinFilter = TextureFilter.Linear;
                    }
                }
            }

            // The corners span clip space from -1 to 1 at depth 0.5, so the quad covers the whole
            // viewport; UV (0,0) sits at the top left and (1,1) at the bottom right, so textures
            // appear upright.
            VertexPositionTexture[] verts =
            {
                new VertexPositionTexture(new Vector3(-1f, 1f, 0.5f), new Vector2(0, 0)),
                new VertexPositionTexture(new Vector3(1f, 1f, 0.5f), new Vector2(1, 0)),
                new VertexPositionTexture(new Vector3(1f, -1f, 0.5f), new Vector2(1, 1)),
                new VertexPositionTexture(new Vector3(-1f, -1f, 0.5f), new Vector2(0, 1))
            };

            // Two triangles share the 0-2 diagonal; both wind clockwise on screen, which is the
            // orientation kept by default counter-clockwise culling.
            ushort[] indices = { 0, 1, 2, 0, 2, 3 };

            m_vertexDecl = new VertexDeclaration(GraphicsDevice, VertexPositionTexture.VertexElements);
            // The byte size is the 20-byte vertex stride times 4 vertices, giving 80 bytes.
            m_vertexBuffer = new VertexBuffer(GraphicsDevice, VertexPositionTexture.SizeInBytes * verts.Length, BufferUsage.WriteOnly);
            m_vertexBuffer.SetData<VertexPositionTexture>(verts);

            // Six 16-bit indices take 12 bytes.
            m_indexBuffer = new IndexBuffer(GraphicsDevice, sizeof(ushort) * indices.Length, BufferUsage.WriteOnly, IndexElementSize.SixteenBits);
            m_indexBuffer.SetData<ushort>(indices);
        }

        /// <summary>
        /// Copies values from a parameter of one effect into the same-named parameter of another,
        /// recursing through struct members by name and through array elements by index; only bool,
        /// int and float scalars are actually written, and any other class, or a class mismatch, is
        /// left untouched.
        /// </summary>
        void TransferParameter(EffectParameter prev, EffectParameter next)
        {
            // Special case structures in case the member layout changed
            if (prev.ParameterClass == EffectParameterClass.Struct &&
                next.ParameterClass == EffectParameterClass.Struct)
            {
                foreach (EffectParameter parm2 in prev.StructureMembers)
                {
                    // A member missing from the new layout comes back null and is skipped, so
                    // renamed or removed struct fields are dropped quietly.
                    EffectParameter parm = next.StructureMembers[parm2.Name];

                    if (parm != null)
                        TransferParameter(parm2, parm);
                }
            }
            else if ((prev.ParameterClass == EffectParameterClass.Scalar ||
                      prev.ParameterClass == EffectParameterClass.Vector ||
                      prev.ParameterClass == EffectParameterClass.MatrixRows ||
                      prev.ParameterClass == EffectParameterClass.MatrixColumns) &&
                    (next.ParameterClass == EffectParameterClass.Scalar ||
                     next.ParameterClass == EffectParameterClass.Vector ||
                     next.ParameterClass == EffectParameterClass.MatrixRows ||
                     next.ParameterClass == EffectParameterClass.MatrixColumns))
            {
                // The rest of our parameters might be sub elements of a basic parameter
                for (int i = 0; i < prev.Elements.Count && i < next.Elements.Count; ++i)
                {
                    // Scalars are copied by their old type; a scalar of any type other than bool,
                    // int or float is skipped.
                    if (prev.Elements[i].ParameterClass == EffectParameterClass.Scalar &&
                        next.Elements[i].ParameterClass == EffectParameterClass.Scalar)
                    {
                        if (prev.Elements[i].ParameterType == EffectParameterType.Bool)
                        {
                            bool b = prev.Elements[i].GetValueBoolean();
                            next.Elements[i].SetValue(b);
                        }
                        else if (prev.Elements[i].ParameterType == EffectParameterType.Int32)
                        {
                            int b = prev.Elements[i].GetValueInt32();
                            next.Elements[i].SetValue(b);
                        }
                        else if (prev.Elements[i].ParameterType == EffectParameterType.Single)
                        {
                            float b = prev.Elements[i].GetValueSingle();
                            next.Elements[i].SetValue(b);
                        }
                    }
                    else
                    {
                        // Vector and matrix elements recurse, so their own scalar elements are
                        // copied one by one.
                        TransferParameter(prev.Elements[i], next.Elements[i]);
                    }
                }
            }
        }

        /// <summary>
        /// The order inside Draw matters: resources are swapped in first, then device state is
        /// applied, and only then does the effect draw, so a change queued before this frame is
        /// already visible in it.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            lock (m_effectLock)
            {
                if (m_effectCode != null)
                {
                    // Compiled before the old effect is disposed, so if the device rejects the
                    // code, the previous effect stays in use and the code is dropped.
                    Effect effect = null;
                    try
                    {
                        effect = new Effect(GraphicsDevice, m_effectCode, CompilerOptions.None, null);
                    }
                    catch { }
                    // Cleared even when creation failed, so bad code is not retried on every
                    // frame.
                    m_effectCode = null;

                    if (effect != null)
                    {
                        if (m_effect != null)
                        {
                            m_effect.Dispose();
                            m_effect = null;
                        }

                        m_effect = effect;

                        // The callback runs while m_effectLock is held; the same thread may set
                        // EffectCode from inside it, but other threads that touch the effect
                        // properties wait until it returns.
                        EffectCreated(m_effect);
                    }
                }
            }

            // If textures need to be loaded
            if (m_pendingTextureLoads > 0)
            {
                lock (m_textureLock)
                {
                    for (int i = 0; i < m_textures.Length; ++i)
                    {
                        // If the user is requesting a new file to be loaded
                        if (!String.IsNullOrEmpty(m_textureToLoad[i]))
                        {
                            // If there's an existing texture, dispose of it
                            if (m_textures[i] != null)
                            {
                                m_textures[i].Dispose();
                                m_textures[i] = null;
                            }

                            // A file that can't be loaded leaves the slot empty.
                            try
                            {
                                // Loading happens here on the drawing thread, no matter which
                                // thread called LoadTexture.
                                m_textures[i] = Texture2D.FromFile(GraphicsDevice, m_textureToLoad[i]);
                                // The name is set to the source path, so GetTexturePS callers can
                                // tell which file occupies a slot.
                                m_textures[i].Name = m_textureToLoad[i];
                            }
                            catch { }
                            // The counter drops only for slots that held a request, so loads
                            // queued by LoadTexture during this loop are not lost.
                            --m_pendingTextureLoads;
                        }

                        // We don't want to reset pending loads to 0
                        // because LoadTexture might've added one more
                        m_textureToLoad[i] = null;
                    }
                }
            }

            // Set the appropriate sampler states for the pixel shader
            lock (m_samplerStateLock)
            {
                // Every slot is applied on every frame; the array index is the sampler register.
                for (int i = 0; i < m_psSamplerStates.Length; ++i)
                    m_psSamplerStates[i].ApplyState(GraphicsDevice, i);
            }

            lock (m_textureLock)
            {
                // Set the textures
                // The viewport will be the size of the first texture that's non-null
                bool adjustedViewport = false;
                // Empty slots are bound as null, which clears whatever texture was in that
                // register before; if every slot is empty, the viewport is left as it was.
                for (int i = 0; i < m_textures.Length; ++i)
                {
                    if (!adjustedViewport && m_textures[i] != null)
                    {
                        // The first non-null slot sets the size: with slot 0 empty and a 512x256
                        // texture in slot 1, the output becomes 512x256.
                        Viewport vp = GraphicsDevice.Viewport;
                        vp.Width = m_textures[i].Width;
                        vp.Height = m_textures[i].Height;

                        GraphicsDevice.Viewport = vp;

                        adjustedViewport = true;
                    }

                    GraphicsDevice.Textures[i] = m_textures[i];
                }
            }

            GraphicsDevice.VertexDeclaration = m_vertexDecl;
            // The stride of 20 bytes matches the layout of VertexPositionTexture.
            GraphicsDevice.Vertices[0].SetSource(m_vertexBuffer, 0, VertexPositionTexture.SizeInBytes);
            GraphicsDevice.Indices = m_indexBuffer;

            if (m_effect != null)
            {
                // The technique chosen by name is drawn; a null or unknown name keeps the current one.
                string techniqueName = ActiveTechniqueName;
                if (techniqueName != null && m_effect.Techniques[techniqueName] != null)
                    m_effect.CurrentTechnique = m_effect.Techniques[techniqueName];

                // Annotation values are written first and the user delegate runs after them, so
                // the delegate can override them; both happen before Begin, so the passes see the
                // final values.
                OnUpdateEffect(gameTime);

                // Compiled shader errors can kill the device, so don't let them through
                try
                {
                    m_effect.Begin();

                    foreach (EffectPass pass in m_effect.CurrentTechnique.Passes)
                    {
                        pass.Begin();
                        // Base vertex 0, minimum index 0, 4 vertices, start index 0 and 2
                        // triangles use all 6 indices of the quad.
                        GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 4, 0, 2);
                        pass.End();
                    }

                    m_effect.End();
                }
                catch { }
            }

            base.Draw(gameTime);
        }

        
        /// <summary>
        /// Fills every parameter that carries a string annotation named Source, matched without
        /// regard to case, from game time, the viewport or a texture slot, and then calls
        /// UpdateEffect. For a parameter, only the first Source annotation in one of these three
        /// families is used; other annotations are passed over and the scan continues.
        /// </summary>
        void OnUpdateEffect(GameTime gameTime)
        {
            // Look through every parameter...
            foreach (EffectParameter parm in m_effect.Parameters)
            {
                // ...and each annotation...
                foreach (EffectAnnotation anno in parm.Annotations)
                {
                    // ...looking for Source string annotations.
                    // Those indicate values the resource manager should provide, so we try to figure out what the user wants...
                    if (anno.Name.Equals("Source", StringComparison.CurrentCultureIgnoreCase) &&
                        anno.ParameterType == EffectParameterType.String)
                    {
                        // Source annotations have the form Source.Object.Property (e.g. GameTime.TotalGameTime.Seconds)
                        string strValue = anno.GetValueString();
                        string[] strSource = strValue.Split('.');

                        if (strSource != null && strSource.Length > 0)
                        {
                            // Store the game time?
                            if (strSource[0].Equals("GameTime", StringComparison.CurrentCultureIgnoreCase) &&
                                strSource.Length >= 3)
                            {
                                // Stays zero when the second segment names neither elapsed nor
                                // total time, so "GameTime.Foo.Seconds" writes 0.
                                TimeSpan ts = TimeSpan.Zero;

                                if (strSource[1].Equals("ElapsedGameTime", StringComparison.CurrentCultureIgnoreCase) ||
                                    strSource[1].Equals("ElapsedTime", StringComparison.CurrentCultureIgnoreCase))
                                    ts = gameTime.ElapsedGameTime;
                                else if (strSource[1].Equals("TotalGameTime", StringComparison.CurrentCultureIgnoreCase) ||
                                    strSource[1].Equals("TotalTime", StringComparison.CurrentCultureIgnoreCase))
                                    ts = gameTime.TotalGameTime;

                                // Days through Milliseconds are whole TimeSpan components written
                                // as int, while Ticks and the Total values are written as float:
                                // at 90.5 s of total time, "GameTime.TotalTime.Seconds" gives 30,
                                // "Minutes" gives 1 and "TotalSeconds" gives 90.5.
                                if (strSource[2].Equals("Days", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue(ts.Days);

                                else if (strSource[2].Equals("Hours", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue(ts.Hours);

                                else if (strSource[2].Equals("Minutes", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue(ts.Minutes);

                                else if (strSource[2].Equals("Seconds", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue(ts.Seconds);

                                else if (strSource[2].Equals("Milliseconds", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue(ts.Milliseconds);

                                else if (strSource[2].Equals("Ticks", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue((float)ts.Ticks);

                                else if (strSource[2].Equals("TotalDays", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue((float)ts.TotalDays);

                                else if (strSource[2].Equals("TotalHours", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue((float)ts.TotalHours);

                                else if (strSource[2].Equals("TotalMinutes", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue((float)ts.TotalMinutes);

                                else if (strSource[2].Equals("TotalSeconds", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue((float)ts.TotalSeconds);

                                else if (strSource[2].Equals("TotalMilliseconds", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue((float)ts.TotalMilliseconds);

                                // Stops scanning this parameter's annotations even when the third
                                // segment matched nothing, in which case the parameter is left
                                // unchanged.
                                break;
                            }
                            // Store a viewport property?
                            else if (strSource[0].Equals("Viewport", StringComparison.CurrentCultureIgnoreCase) &&
                                strSource.Length >= 2)
                            {
                                // X, Y, Width and Height are written as int; MinDepth, MaxDepth
                                // and AspectRatio as float; TitleSafeArea as a Vector4 of x, y,
                                // width and height. This reads the viewport as Draw set it for
                                // this frame.
                                if (strSource[1].Equals("X", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue(GraphicsDevice.Viewport.X);

                                else if (strSource[1].Equals("Y", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue(GraphicsDevice.Viewport.Y);

                                else if (strSource[1].Equals("Width", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue(GraphicsDevice.Viewport.Width);

                                else if (strSource[1].Equals("Height", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue(GraphicsDevice.Viewport.Height);

                                else if (strSource[1].Equals("MinDepth", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue(GraphicsDevice.Viewport.MinDepth);

                                else if (strSource[1].Equals("MaxDepth", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue(GraphicsDevice.Viewport.MaxDepth);

                                else if (strSource[1].Equals("AspectRatio", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue(GraphicsDevice.Viewport.AspectRatio);

                                else if (strSource[1].Equals("TitleSafeArea", StringComparison.CurrentCultureIgnoreCase))
                                    parm.SetValue(new Vector4(
                                        GraphicsDevice.Viewport.TitleSafeArea.X,
                                        GraphicsDevice.Viewport.TitleSafeArea.Y,
                                        GraphicsDevice.Viewport.TitleSafeArea.Width,
                                        GraphicsDevice.Viewport.TitleSafeArea.Height));

                                break;
                            }
                            // Store a texture property?
                            else if (strSource[0].StartsWith("Texture", StringComparison.CurrentCultureIgnoreCase) &&
                                strSource.Length >= 2)
                            {
                                // The slot comes from the text after the 7 letters of "Texture":
                                // "Texture3.Width" reads slot 3, while a bare "Texture" or a
                                // suffix that does not parse falls back to slot 0, because
                                // TryParse writes 0 on failure.
                                int textureSlotNum = 0;
                                if (strSource[0].Length > 7)
                                    int.TryParse(strSource[0].Substring(7, strSource[0].Length - 7), out textureSlotNum);

                                // An out-of-range slot, or a slot with no texture loaded, leaves
                                // the parameter unchanged.
                                if (textureSlotNum >= 0 && textureSlotNum < m_psSamplerStates.Length)
                                {
                                    if (m_textures[textureSlotNum] != null)
                                    {
                                        // "Size" must match exactly and writes a Vector2; the
                                        // other properties match by suffix, so
                                        // "Texture1.PixelWidth" also writes the width.
                                        if (strSource[1].Equals("Size", StringComparison.CurrentCultureIgnoreCase))
                                            parm.SetValue(new Vector2(m_textures[textureSlotNum].Width, m_textures[textureSlotNum].Height));

                                        else if (strSource[1].EndsWith("Width", StringComparison.CurrentCultureIgnoreCase))
                                            parm.SetValue(m_textures[textureSlotNum].Width);

                                        else if (strSource[1].EndsWith("Height", StringComparison.CurrentCultureIgnoreCase))
                                            parm.SetValue(m_textures[textureSlotNum].Height);

                                        else if (strSource[1].EndsWith("LevelCount", StringComparison.CurrentCultureIgnoreCase))
                                            parm.SetValue(m_textures[textureSlotNum].LevelCount);
                                    }
                                }

                                break;
                            }
                        }
                    }
                }
            }

            UpdateEffect(gameTime, m_effect);

            return;
        }

        /// <summary>
        /// Only queues the request; the file is loaded on the next Draw. The index must lie within
        /// SamplerStateCount, and a second request for the same slot before that Draw replaces the
        /// first path.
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
        /// Returns null for a slot that is empty or whose last load failed.
        /// </summary>
        public Texture2D GetTexturePS(int index)
        {
            lock (m_textureLock)
                return m_textures[index];
        }

        public SamplerStateBlock GetSamplerStatePS(int index)
        {
            lock (m_samplerStateLock)
                return m_psSamplerStates[index];
        }

        /// <summary>
        /// The new state takes effect at the next Draw, which applies all slots.
        /// </summary>
        public void SetSamplerStatePS(SamplerStateBlock samplerState, int index)
        {
            lock (m_samplerStateLock)
                m_psSamplerStates[index] = samplerState;
        }
    }
}
