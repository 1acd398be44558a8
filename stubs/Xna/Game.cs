// Stand-in for XNA Framework 3.1's game loop (Microsoft.Xna.Framework): a plain Windows Forms loop
// that lets the project's games and components run; it is not the real engine.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class Game
    {
        private readonly Form form = new GameForm();
        private volatile bool exiting;
        internal GraphicsDeviceManager graphicsDeviceManager;

        public Game()
        {
            Window = new GameWindow(form.Handle);
            Components = new GameComponentCollection(this);
            Content = new ContentManager();
        }

        public GameWindow Window { get; private set; }
        public GameComponentCollection Components { get; private set; }
        public ContentManager Content { get; private set; }
        /// <summary>
        /// Only stored: this stub never shows or hides the cursor, while XNA hides it over the
        /// window when this is false.
        /// </summary>
        public bool IsMouseVisible { get; set; }
        public bool IsFixedTimeStep { get; set; }
        public bool IsActive { get { return Form.ActiveForm == form; } }

        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDeviceManager != null ? graphicsDeviceManager.GraphicsDevice : null; }
        }

        internal bool IsInitialized { get; private set; }

        /// <summary>
        /// Creates the device, initializes the components, then runs Update and Draw on the calling
        /// thread, pumping Windows Forms messages, until Exit is called.
        /// </summary>
        public void Run()
        {
            if (graphicsDeviceManager != null)
                graphicsDeviceManager.CreateDevice();
            Initialize();
            BeginRun();
            form.Show();

            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan last = TimeSpan.Zero;
            while (!exiting)
            {
                Application.DoEvents();
                TimeSpan now = clock.Elapsed;
                GameTime gameTime = new GameTime(now, now - last);
                last = now;

                Update(gameTime);
                if (!exiting && BeginDraw())
                {
                    Draw(gameTime);
                    EndDraw();
                }
                // Fixed steps only add a 16 ms sleep here, and each Update still gets the measured
                // time; in XNA IsFixedTimeStep defaults to true, unlike this false default, and
                // Update then gets an even 1/60 s step, several times per Draw when behind.
                Thread.Sleep(IsFixedTimeStep ? 16 : 1);
            }
            form.Dispose();
        }

        public void Exit()
        {
            exiting = true;
        }

        protected virtual void Initialize()
        {
            IsInitialized = true;
            foreach (GameComponent component in Components.ToArray())
                component.Initialize();
        }

        protected virtual void BeginRun()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
            // All components update in the order they were added; XNA skips disabled ones and
            // orders the rest by UpdateOrder.
            foreach (GameComponent component in Components.ToArray())
                component.Update(gameTime);
        }

        protected virtual bool BeginDraw()
        {
            return GraphicsDevice != null;
        }

        protected virtual void Draw(GameTime gameTime)
        {
            // In the order added; XNA skips components that are not Visible and orders the rest by
            // DrawOrder.
            foreach (GameComponent component in Components.ToArray())
            {
                DrawableGameComponent drawable = component as DrawableGameComponent;
                if (drawable != null)
                    drawable.Draw(gameTime);
            }
        }

        protected virtual void EndDraw()
        {
            GraphicsDevice.Present(null, null, Window.Handle);
        }
    }

    /// <summary>
    /// The game's window. Mono raises LocationChanged before the X11 window has moved, so a
    /// handler that reads the window's screen position sees the old one; the event is raised once
    /// the move is done, as on Windows.
    /// </summary>
    internal class GameForm : Form
    {
        protected override void OnLocationChanged(EventArgs e)
        {
            BeginInvoke((Action)(() => base.OnLocationChanged(e)));
        }
    }

    public class GameWindow
    {
        internal GameWindow(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }
    }

    public class GameTime
    {
        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
    }

    public class GameComponent
    {
        public GameComponent(Game game)
        {
            Game = game;
        }

        public Game Game { get; private set; }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }
    }

    public class DrawableGameComponent : GameComponent
    {
        private bool contentLoaded;

        public DrawableGameComponent(Game game) : base(game)
        {
        }

        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }

        /// <summary>
        /// Loads the content once, as soon as the game has a device.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            if (!contentLoaded && GraphicsDevice != null)
            {
                contentLoaded = true;
                LoadContent();
            }
        }

        protected virtual void LoadContent()
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }
    }

    /// <summary>
    /// Safe to change from any thread; the game loop works on a copy. A component added to a
    /// running game is initialized at once.
    /// </summary>
    public class GameComponentCollection
    {
        private readonly Game game;
        private readonly List<GameComponent> items = new List<GameComponent>();

        internal GameComponentCollection(Game game)
        {
            this.game = game;
        }

        public int Count
        {
            get { lock (items) return items.Count; }
        }

        public GameComponent this[int index]
        {
            get { lock (items) return items[index]; }
        }

        public void Add(GameComponent component)
        {
            lock (items)
                items.Add(component);
            if (game.IsInitialized)
                component.Initialize();
        }

        public bool Remove(GameComponent component)
        {
            lock (items)
                return items.Remove(component);
        }

        public void RemoveAt(int index)
        {
            lock (items)
                items.RemoveAt(index);
        }

        internal GameComponent[] ToArray()
        {
            lock (items)
                return items.ToArray();
        }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            game.graphicsDeviceManager = this;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        /// <summary>
        /// The depth format, multisampling and vertical sync are only stored here; XNA applies them
        /// to the device.
        /// </summary>
        public DepthFormat PreferredDepthStencilFormat { get; set; }
        public bool PreferMultiSampling { get; set; }
        public bool SynchronizeWithVerticalRetrace { get; set; }
        internal GraphicsDevice GraphicsDevice { get; private set; }

        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;
        public event EventHandler DeviceCreated;

        internal void CreateDevice()
        {
            GraphicsDeviceInformation information = new GraphicsDeviceInformation();
            information.PresentationParameters.BackBufferWidth = PreferredBackBufferWidth;
            information.PresentationParameters.BackBufferHeight = PreferredBackBufferHeight;
            if (PreparingDeviceSettings != null)
                PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs(information));

            GraphicsDevice = new GraphicsDevice(information.PresentationParameters);
            if (DeviceCreated != null)
                DeviceCreated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Resets the device to the preferred back buffer size.
        /// </summary>
        public void ApplyChanges()
        {
            // Only the back buffer size is applied, and only once Run has created the device; XNA
            // applies every preferred setting.
            if (GraphicsDevice != null)
                GraphicsDevice.Reset(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }
    }

    public class GraphicsDeviceInformation
    {
        public GraphicsDeviceInformation()
        {
            PresentationParameters = new PresentationParameters();
        }

        public PresentationParameters PresentationParameters { get; private set; }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation graphicsDeviceInformation)
        {
            GraphicsDeviceInformation = graphicsDeviceInformation;
        }

        public GraphicsDeviceInformation GraphicsDeviceInformation { get; private set; }
    }
}

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        public string RootDirectory { get; set; }
    }
}
