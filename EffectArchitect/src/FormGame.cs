using System;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XnaColor = Microsoft.Xna.Framework.Graphics.Color;

namespace Effect_Architect
{
	/// <summary>
	/// Hosts the XNA game loop but can present its frames into another form or control, hiding its
	/// own window and keeping it aligned behind the host's client area.
	/// </summary>
	public class FormGame : Game
	{
		public static XnaColor ClearColor = XnaColor.Black;
		/// <summary>
		/// Shared by every instance; BeginDraw resizes it to the host's client size and the back
		/// buffer grows to match but never shrinks.
		/// </summary>
		public static Viewport Viewport = new Viewport()
		{
			X = 0,
			Y = 0,
			Width = 1024,
			Height = 768,
			MinDepth = 0.01f,
			MaxDepth = 1.0f
		};

		public Window1 EditorWindow;

		private GraphicsDeviceManager graphics;
		private Form gameForm;
		private Form targetForm;
		private Control targetControl;

		private bool targetFormActive;

		private bool drawingOnTargetForm;
		private bool activeFixedTimeStep;
		private bool deactiveFixedTimeStep;
		private bool resizingTargetForm;
		private bool resetGraphicDevice;



		public GraphicsDeviceManager GraphicsDeviceManager
		{
			get
			{
				return graphics;
			}
		}

		public Form TargetForm
		{
			get
			{
				return targetForm;
			}
			set
			{
				if (targetForm != value)
				{
					if (targetForm != null)
						UnhookTargetFormEvents();

					targetForm = value;

					HookTargetFormEvents();
				}
			}
		}

		public Control TargetControl
		{
			get
			{
				return targetControl;
			}
			set
			{
				if (targetControl != value)
				{
					if (targetControl != null)
						UnhookTargetControlEvents();

					targetControl = value;

					if (targetControl != null)
						TargetForm = targetControl.FindForm();

					HookTargetControlEvents();
				}
			}
		}

		public bool IsDrawingOnTargetForm
		{
			get
			{
				return drawingOnTargetForm;
			}
			set
			{
				// Only a true-to-false switch invalidates the target form, so it repaints itself
				// over the last presented frame; a failure there must not stop the flag from
				// changing.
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
			get
			{
				return activeFixedTimeStep;
			}
			set
			{
				activeFixedTimeStep = value;
				if (IsActive)
					IsFixedTimeStep = activeFixedTimeStep;
			}
		}

		public bool IsDeactiveFixedTimeStep
		{
			get
			{
				return deactiveFixedTimeStep;
			}
			set
			{
				deactiveFixedTimeStep = value;
				if (!IsActive)
					IsFixedTimeStep = deactiveFixedTimeStep;
			}
		}

		/// <summary>
		/// Hides Game.IsActive so activity follows the target form's Activated and Deactivate
		/// events whenever a target form is set.
		/// </summary>
		public new bool IsActive
		{
			get
			{
				return targetForm != null ? targetFormActive : base.IsActive;
			}
		}



		/// <summary>
		/// The cast picks the Form overload; without it the call would be ambiguous with the
		/// Control overload.
		/// </summary>
		public FormGame() : this((Form)null)
		{
		}

		/// <summary> draw game on target control and used graphic sevice on the target control form. </summary>
		public FormGame(Control targetControl) : this(targetControl != null ? targetControl.FindForm() : null)
		{
			TargetControl = targetControl;
		}

		/// <summary> draw game on target form and used graphic sevice on the target form. </summary>
		public FormGame(Form targetForm)
		{
			// Content.RootDirectory not as null, but as string.Empty.
			// Because GraphicsDeviceManager constructor set an invalid path to Content.RootDirectory.
			// If Content.RootDirectory has an invalid path, game will be not successfully initialized.
			Content.RootDirectory = string.Empty;

			// Allow mouse visible for a game form.
			IsMouseVisible = true;
			graphics = new GraphicsDeviceManager(this)
			{
				PreferredBackBufferWidth = Viewport.Width,
				PreferredBackBufferHeight = Viewport.Height,
				PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8,
				PreferMultiSampling = false,
				SynchronizeWithVerticalRetrace = false
			};

			// Override settings preparing.
			graphics.PreparingDeviceSettings += OnGraphicsDevicePrepareSettings;

			// The game window is a Windows Forms form; its events are hooked here so it can hide
			// itself and track the target form.
			gameForm = Control.FromHandle(Window.Handle) as Form;
			gameForm.Shown += GameForm_Shown;
			gameForm.LocationChanged += GameForm_LocationChanged;

			// Hook target form events.
			TargetForm = targetForm;

			// Enable deactive fixed time step.
			deactiveFixedTimeStep = true;
		}

		protected override void BeginRun()
		{
			base.BeginRun();
			// If targetForm is a valid instance, show it!
			if (targetForm != null)
				targetForm.Show();
		}

		/// <summary>
		/// Returning false skips the frame, which happens while the host is hidden or the device
		/// cannot draw.
		/// </summary>
		protected override bool BeginDraw()
		{
			if (targetControl != null)
			{
				if (!targetControl.Visible)
					return false;

				// Only the viewport follows the host's size exactly; the back buffer is enlarged
				// below when needed.
				if (targetControl.ClientSize.Width != Viewport.Width || targetControl.ClientSize.Height != Viewport.Height)
				{
					var viewport = Viewport;
					viewport.Width = targetControl.ClientSize.Width;
					viewport.Height = targetControl.ClientSize.Height;
					Viewport = viewport;
				}
			}
			else if (targetForm != null && drawingOnTargetForm)
			{
				if (!targetForm.Visible)
					return false;

				if (targetForm.ClientSize.Width != Viewport.Width || targetForm.ClientSize.Height != Viewport.Height)
				{
					var viewport = Viewport;
					viewport.Width = targetForm.ClientSize.Width;
					viewport.Height = targetForm.ClientSize.Height;
					Viewport = viewport;
				}
			}

			// If graphics preferred back buffer size was changed, need call ApplyChanges to update.
			if (graphics.PreferredBackBufferWidth < Viewport.Width || graphics.PreferredBackBufferHeight < Viewport.Height)
			{
				graphics.PreferredBackBufferWidth = Viewport.Width;
				graphics.PreferredBackBufferHeight = Viewport.Height;
				resetGraphicDevice = true;
			}

			// Resets are held back during an interactive resize and run once in
			// TargetForm_ResizeEnd, so dragging a border does not recreate the device on every
			// step. Until then frames are skipped, as the viewport may not fit the old buffer.
			if (resetGraphicDevice && !resizingTargetForm)
			{
				// Update game graphics settings and create/reset graphics service.
				graphics.ApplyChanges();
				resetGraphicDevice = false;
			}

			if (!resetGraphicDevice && base.BeginDraw())
			{
				GraphicsDevice.Viewport = Viewport;
				// Clear scene.
				GraphicsDevice.Clear(ClearColor);

				// Return draw avaibled.
				return true;
			}

			return false;
		}

		protected override void EndDraw()
		{
			if (targetControl != null)
			{
				var viewport = new Rectangle
				{
					Width = targetControl.ClientSize.Width,
					Height = targetControl.ClientSize.Height,
				};

				// Copies only the control-sized top-left part of the back buffer into the
				// control's window handle.
				GraphicsDevice.Present(viewport, null, targetControl.Handle);
			}
			else if (targetForm != null && drawingOnTargetForm)
			{
				// The client-sized top-left part of the back buffer, as BeginDraw sizes the
				// viewport.
				var viewport = new Rectangle
				{
					Width = targetForm.ClientSize.Width,
					Height = targetForm.ClientSize.Height,
				};

				// Present a graphics device for draw on specified client control.
				GraphicsDevice.Present(viewport, null, targetForm.Handle);
			}
			else
				base.EndDraw();
		}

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
				// The game window stays hidden behind a new target too, as GameForm_Shown hides it.
				gameForm.Hide();
				try
				{
					// Aligns the game window and sizes the buffer at once instead of waiting for
					// the first event; errors are ignored because the device may not exist yet.
					TargetForm_Move(targetForm, EventArgs.Empty);
					TargetForm_ClientSizeChanged(targetForm, EventArgs.Empty);
				}
				catch { }

				// XNA mouse coordinates become relative to the target form.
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
			// Restore game mouse.
			Mouse.WindowHandle = Window.Handle;

			// Show game form after released target form.
			gameForm.Show();
		}



		private void HookTargetControlEvents()
		{
			// When the control is the form itself, disposal is handled through the form events
			// instead.
			if (targetControl != null && targetControl != targetForm)
			{
				targetControl.Disposed += TargetControl_Disposed;
			}
		}

		private void UnhookTargetControlEvents()
		{
			if (targetControl != null && targetControl != targetForm)
			{
				targetControl.Disposed -= TargetControl_Disposed;
			}
		}



		/// <summary>
		/// Clearing the property unhooks the control, which stops drawing on a disposed handle.
		/// </summary>
		private void TargetControl_Disposed(object sender, EventArgs e)
		{
			TargetControl = null;
		}

		private void TargetForm_Move(object sender, EventArgs e)
		{
			// The difference between the client origin and the window location is the title bar
			// and border size; subtracting it puts the game client area over the target client
			// area.
			var gamePoint = gameForm.PointToScreen(gameForm.ClientRectangle.Location);
			var formPoint = targetForm.PointToScreen(targetForm.ClientRectangle.Location);
			gameForm.Location = new System.Drawing.Point(
				formPoint.X - (gamePoint.X - gameForm.Location.X),
				formPoint.Y - (gamePoint.Y - gameForm.Location.Y));
		}

		private void TargetForm_ResizeBegin(object sender, EventArgs e)
		{
			resizingTargetForm = true;
		}

		private void TargetForm_ClientSizeChanged(object sender, EventArgs e)
		{
			try
			{
				// Width and height are checked separately so only the dimension that grew is
				// raised.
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
				// Runs even if GraphicsDevice throws, so the window keeps its position.
				TargetForm_Move(sender, e);
			}
		}

		private void TargetForm_ResizeEnd(object sender, EventArgs e)
		{
			resizingTargetForm = false;

			if (resetGraphicDevice)
			{
				// Update graphics settings.
				graphics.ApplyChanges();
				resetGraphicDevice = false;
			}
		}

		private void TargetForm_Activated(object sender, EventArgs e)
		{
			targetFormActive = true;
			IsFixedTimeStep = IsActiveFixedTimeStep;
		}

		private void TargetForm_Deactivate(object sender, EventArgs e)
		{
			targetFormActive = false;
			IsFixedTimeStep = IsDeactiveFixedTimeStep;
		}

		/// <summary>
		/// Closing the host ends the game loop unless another handler cancelled the close.
		/// </summary>
		private void TargetForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (!e.Cancel)
				Exit();
		}

		protected virtual void OnGraphicsDevicePrepareSettings(object sender, PreparingDeviceSettingsEventArgs e)
		{
			// Copy keeps the back buffer after Present, which presenting a sub-rectangle into
			// another window handle relies on.
			e.GraphicsDeviceInformation.PresentationParameters.SwapEffect = SwapEffect.Copy;
		}

		private void GameForm_Shown(object sender, EventArgs e)
		{
			if (targetForm != null || targetControl != null)
			{
				// The game window stays hidden while drawing goes to a host.
				gameForm.Hide();
			}
		}

		private void GameForm_LocationChanged(object sender, EventArgs e)
		{
			if (targetForm != null)
			{
				TargetForm_Move(sender, e);
			}
		}
	}
}
