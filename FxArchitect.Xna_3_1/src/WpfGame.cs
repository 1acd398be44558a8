/*
 * Runs an XNA Game that presents its frames into a Windows Forms control or form rather than into
 * its own window. While a target is set, the game window is kept hidden and is moved so its client
 * area lies under the target form's client area. Events from the target form keep the back-buffer
 * size, active state, fixed time step and exit in step with that form. BeginDraw fits the viewport
 * to the target's client size, grows the back buffer when needed, and applies device resets
 * outside drag-resizes. EndDraw then presents that client-sized rectangle to the target's handle.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace FxArchitect.Xna_3_1
{
    public class WpfGame : Game
    {
        GraphicsDeviceManager graphics;
        System.Windows.Forms.Form gameForm;
        System.Windows.Forms.Form targetForm;
        System.Windows.Forms.Control targetControl;
        /// <summary>
        /// Backs IsActive while a target form is set; only Activated and Deactivate change it.
        /// </summary>
        bool targetFormActive;
        bool drawingOnTargetForm;
        /// <summary>
        /// The IsFixedTimeStep value to use while active; the next field is the value to use while
        /// inactive.
        /// </summary>
        bool activeFixedTimeStep;
        bool deactiveFixedTimeStep;
        /// <summary>
        /// True between ResizeBegin and ResizeEnd; a pending device reset waits while it is set.
        /// </summary>
        bool resizingTargetForm;
        /// <summary>
        /// Marks a pending ApplyChanges; BeginDraw skips frames while it stays set.
        /// </summary>
        bool resetGraphicDevice;
        /// <summary>
        /// Its 1024x768 size also seeds the preferred back-buffer size in the constructor.
        /// </summary>
        Viewport viewport = new Viewport { X = 0, Y = 0, Width = 1024, Height = 768, MinDepth = 0.01f, MaxDepth = 1f };
        Color clearColor = Color.Black;

        public GraphicsDeviceManager GraphicsDeviceManager { get { return graphics; } }
        public System.Windows.Forms.Form TargetForm
        {
            get { return targetForm; }
            set
            {
                // Assigning the current form again does nothing; the old form's handlers are
                // removed before the new ones are added.
                if (targetForm != value)
                {
                    if (targetForm != null) UnhookTargetFormEvents();
                    targetForm = value;
                    HookTargetFormEvents();
                }
            }
        }
        public System.Windows.Forms.Control TargetControl
        {
            get { return targetControl; }
            set
            {
                if (targetControl != value)
                {
                    if (targetControl != null) UnhookTargetControlEvents();
                    targetControl = value;
                    // A null control leaves TargetForm as it was; a control not on any form makes
                    // FindForm return null, which clears TargetForm and shows the game window.
                    if (targetControl != null) TargetForm = targetControl.FindForm();
                    HookTargetControlEvents(); 
                }
            }
        }
        public bool IsDrawingOnTargetForm
        {
            get { return drawingOnTargetForm; }
            set {
                // Turning drawing off invalidates the form so it repaints over the last presented
                // frame; any exception from Invalidate is ignored.
                if (drawingOnTargetForm && !value)
                {
                    try
                    {
                        targetForm.Invalidate(false);
                    }
                    catch { }
                    finally
                    {
                        drawingOnTargetForm = value;
                    }
                }
                drawingOnTargetForm = value;
            }
        }
        public bool IsActiveFixedTimeStep
        {
            get { return activeFixedTimeStep; }
            // Takes effect at once only in the matching state; otherwise the next Activated or
            // Deactivate event applies it.
            set { activeFixedTimeStep = value; if (IsActive) IsFixedTimeStep = activeFixedTimeStep; }
        }
        public bool IsDeactiveFixedTimeStep
        {
            get { return deactiveFixedTimeStep; }
            set { deactiveFixedTimeStep = value; if (!IsActive) IsFixedTimeStep = deactiveFixedTimeStep; }
        }
        /// <summary>
        /// Hides the base member rather than overriding it, so only calls made through WpfGame see
        /// this value.
        /// </summary>
        public new bool IsActive { get { return targetForm != null ? targetFormActive : base.IsActive; } }


        public WpfGame() : this((System.Windows.Forms.Form)null) { }
        /// <summary>
        /// The chained constructor gets the control's form first; TargetControl is then set and
        /// hooks Disposed.
        /// </summary>
        public WpfGame(System.Windows.Forms.Control targetControl) : this(targetControl != null ? targetControl.FindForm() : null) { TargetControl = targetControl; }
        public WpfGame(System.Windows.Forms.Form targetForm)
        {
            // Create Graphics Manager
            Content.RootDirectory = string.Empty;
            IsMouseVisible = true;
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = viewport.Width;
            graphics.PreferredBackBufferHeight = viewport.Height;
            graphics.PreferredDepthStencilFormat = Microsoft.Xna.Framework.Graphics.DepthFormat.Depth24Stencil8;
            graphics.PreferMultiSampling = false;
            graphics.SynchronizeWithVerticalRetrace = false;
            graphics.PreparingDeviceSettings += OnGraphicsDevicePrepareSettings;

            // Only for getting form of hidden game window. Not for rendering.
            gameForm = System.Windows.Forms.Control.FromHandle(Window.Handle) as System.Windows.Forms.Form;
            gameForm.Shown += GameForm_Shown;
            gameForm.LocationChanged += GameForm_LocationChanged;

            // Must come after gameForm is read, because hooking the form hides and moves gameForm.
            TargetForm = targetForm;
            // By default the game runs with a fixed step while inactive and with a variable step
            // while active.
            deactiveFixedTimeStep = true;
        }

        #region Sync WpfGame with TargetForm events
        private void HookTargetFormEvents()
        {
            if (targetForm != null)
            {
                targetForm.Move += TargetForm_Move;
                targetForm.ClientSizeChanged += TargetForm_ClientSizeChanged;
                targetForm.ResizeBegin += TargetForm_ResizeBegin;
                targetForm.ResizeEnd += TargetForm_ResizeEnd;
                targetForm.Activated += TargetForm_Activated;
                targetForm.Deactivate += TargetForm_Deactivate;
                targetForm.FormClosing += TargetForm_FormClosing;
                // A new target hides the game window again, as GameForm_Shown does.
                gameForm.Hide();

                // Sync current properties to XNA game
                try
                {
                    // Brings the game window and back buffer in line with the form at once;
                    // exceptions are ignored so the mouse handle below is still set.
                    TargetForm_Move(targetForm, EventArgs.Empty);
                    TargetForm_ClientSizeChanged(targetForm, EventArgs.Empty);
                }
                catch { }
                // Mouse positions are then reported relative to the target form.
                Mouse.WindowHandle = targetForm.Handle;
            }
        }
        private void UnhookTargetFormEvents()
        {
            if (targetForm != null)
            {
                targetForm.Move -= TargetForm_Move;
                targetForm.ClientSizeChanged -= TargetForm_ClientSizeChanged;
                targetForm.ResizeBegin -= TargetForm_ResizeBegin;
                targetForm.ResizeEnd -= TargetForm_ResizeEnd;
                targetForm.Activated -= TargetForm_Activated;
                targetForm.Deactivate -= TargetForm_Deactivate;
                targetForm.FormClosing -= TargetForm_FormClosing;
            }
            // Returns mouse input to the game window and shows it again; HookTargetFormEvents
            // hides it if a new form follows.
            Mouse.WindowHandle = Window.Handle;
            gameForm.Show();
        }

        private void HookTargetControlEvents()
        {
            // Disposed is only tracked for a control that is not the form itself; disposal clears
            // TargetControl but keeps TargetForm.
            if (targetControl != null && targetControl != targetForm) targetControl.Disposed += TargetControl_Disposed;
        }
        private void UnhookTargetControlEvents()
        {
            if (targetControl != null && targetControl != targetForm) targetControl.Disposed -= TargetControl_Disposed;
        }

        private void TargetControl_Disposed(object sender, EventArgs e) { TargetControl = null; }

        /// <summary>
        /// Places the game window so its client origin lands on the target's client origin.
        /// Example: game Location (100,100) with client at screen (108,131) gives a border offset
        /// of (8,31); a target client at (500,400) moves the game window to (492,369).
        /// </summary>
        private void TargetForm_Move(object sender, EventArgs e)
        {
            var gLoc = gameForm.PointToScreen(gameForm.ClientRectangle.Location);
            var tLoc = targetForm.PointToScreen(targetForm.ClientRectangle.Location);
            gameForm.Location = new System.Drawing.Point(tLoc.X - (gLoc.X - gameForm.Location.X), tLoc.Y - (gLoc.Y - gameForm.Location.Y));
        }
        private void TargetForm_ResizeBegin(object sender, EventArgs e) { resizingTargetForm = true; }
        /// <summary>
        /// Only grows the preferred back buffer: with a 1024-wide buffer, a client width of 1280
        /// sets 1280 and marks a reset, while 900 changes nothing. The reset is applied at
        /// ResizeEnd or in BeginDraw.
        /// </summary>
        private void TargetForm_ClientSizeChanged(object sender, EventArgs e)
        {
            try
            {
                if (GraphicsDevice.PresentationParameters.BackBufferWidth < targetForm.ClientSize.Width)
                {
                    graphics.PreferredBackBufferWidth = targetForm.ClientSize.Width;
                    resetGraphicDevice = true;
                }
                if (GraphicsDevice.PresentationParameters.BackBufferHeight < targetForm.ClientSize.Height)
                {
                    graphics.PreferredBackBufferHeight = targetForm.ClientSize.Height;
                    resetGraphicDevice = true;
                }
            }
            finally
            {
                TargetForm_Move(sender, e);
            }
        }
        private void TargetForm_ResizeEnd(object sender, EventArgs e)
        {
            resizingTargetForm = false;
            // Applies any reset that was deferred while the drag-resize was in progress.
            if (resetGraphicDevice)
            {
                graphics.ApplyChanges();
                resetGraphicDevice = false;
            }
        }
        private void TargetForm_Activated(object sender, EventArgs e) { targetFormActive = true; IsFixedTimeStep = IsActiveFixedTimeStep; }
        private void TargetForm_Deactivate(object sender, EventArgs e) { targetFormActive = false; IsFixedTimeStep = IsDeactiveFixedTimeStep; }
        /// <summary>
        /// Exits the game only if no handler that ran earlier has cancelled the close.
        /// </summary>
        private void TargetForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) { if (!e.Cancel) Exit(); }
        #endregion

        #region Game overrided methods
        protected override void BeginRun()
        {
            base.BeginRun();
            // The target form is shown only once the game loop starts.
            if (targetForm != null) targetForm.Show();
        }
        /// <summary>
        /// A target control takes priority over the form, and the form is used only while
        /// IsDrawingOnTargetForm is set. Returning false skips Draw and EndDraw for the frame, for
        /// example while the target is hidden.
        /// </summary>
        protected override bool BeginDraw()
        {
            if (targetControl != null)
            {
                if (!targetControl.Visible) return false;
                if (targetControl.ClientSize.Width != viewport.Width || targetControl.ClientSize.Height != viewport.Height)
                {
                    Viewport vp = viewport;
                    vp.Width = targetControl.ClientSize.Width;
                    vp.Height = targetControl.ClientSize.Height;
                    viewport = vp;
                }
            }
            else if (targetForm != null && drawingOnTargetForm)
            {
                if (!targetForm.Visible) return false;
                if (targetForm.ClientSize.Width != viewport.Width || targetForm.ClientSize.Height != viewport.Height)
                {
                    Viewport vp = viewport;
                    vp.Width = targetForm.ClientSize.Width;
                    vp.Height = targetForm.ClientSize.Height;
                    viewport = vp;
                }
            }
            // Compares against the preferred size, so the back buffer grows to the viewport and
            // never shrinks.
            if (graphics.PreferredBackBufferWidth < viewport.Width || graphics.PreferredBackBufferHeight < viewport.Height)
            {
                graphics.PreferredBackBufferWidth = viewport.Width;
                graphics.PreferredBackBufferHeight = viewport.Height;
                resetGraphicDevice = true;
            }
            // While the form is being dragged the reset waits for ResizeEnd, and frames are skipped
            // until then, as the viewport may not fit the old buffer.
            if (resetGraphicDevice && !resizingTargetForm)
            {
                graphics.ApplyChanges();
                resetGraphicDevice = false;
            }
            var ret = !resetGraphicDevice && base.BeginDraw();
            if (ret)
            {
                // Mouse input follows the same control or form that receives the frame.
                if (targetForm != null || targetControl != null) Mouse.WindowHandle = (targetControl != null ? targetControl : targetForm).Handle;
                // Limits drawing to the target's client size inside a back buffer that may be
                // larger.
                GraphicsDevice.Viewport = viewport;
                GraphicsDevice.Clear(clearColor);
            }
            return ret;
        }
        protected override void EndDraw()
        {
            // Presents only the top-left client-sized part of the back buffer: with a 1280x1024
            // buffer and an 800x600 control, the rectangle is (0,0,800,600). Without a target, the
            // base class presents to the game window.
            if (targetControl != null)
            {
                var rect = new Microsoft.Xna.Framework.Rectangle { Width = targetControl.ClientSize.Width, Height = targetControl.ClientSize.Height };
                GraphicsDevice.Present(rect, null, targetControl.Handle);
            }
            else if (targetForm != null && drawingOnTargetForm)
            {
                var rect = new Microsoft.Xna.Framework.Rectangle { Width = targetForm.ClientSize.Width, Height = targetForm.ClientSize.Height };
                GraphicsDevice.Present(rect, null, targetForm.Handle);
            }
            else base.EndDraw();
        }
        #endregion

        #region Additional events
        /// <summary>
        /// The copy swap effect lets Present take a source rectangle and another window's handle,
        /// as EndDraw does.
        /// </summary>
        protected virtual void OnGraphicsDevicePrepareSettings(object sender, PreparingDeviceSettingsEventArgs e) { e.GraphicsDeviceInformation.PresentationParameters.SwapEffect = SwapEffect.Copy; }

        /// <summary>
        /// Hides the game window again whenever it is shown while a target is set.
        /// </summary>
        private void GameForm_Shown(object sender, EventArgs e) { if (targetForm != null || targetControl != null) gameForm.Hide(); }
        /// <summary>
        /// Snaps the game window back under the target form whenever something else moves it.
        /// </summary>
        private void GameForm_LocationChanged(object sender, EventArgs e) { if (targetForm != null) TargetForm_Move(sender, e); }
        #endregion
    }
}
