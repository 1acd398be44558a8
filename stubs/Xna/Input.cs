// Stand-in for XNA Framework 3.1's mouse input (Microsoft.Xna.Framework.Input), read from Windows
// Forms: position relative to the window of WindowHandle, buttons, and the wheel turned over it.
using System;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState { Released, Pressed }

    public struct MouseState
    {
        public int X { get; internal set; }
        public int Y { get; internal set; }
        public int ScrollWheelValue { get; internal set; }
        public ButtonState LeftButton { get; internal set; }
        public ButtonState MiddleButton { get; internal set; }
        public ButtonState RightButton { get; internal set; }
        public ButtonState XButton1 { get; internal set; }
        public ButtonState XButton2 { get; internal set; }
    }

    public static class Mouse
    {
        private static IntPtr windowHandle;
        private static int scrollWheelValue;

        public static IntPtr WindowHandle
        {
            get { return windowHandle; }
            set
            {
                if (value == windowHandle)
                    return;
                Control window = Control.FromHandle(windowHandle);
                if (window != null)
                    window.MouseWheel -= Window_MouseWheel;
                windowHandle = value;
                window = Control.FromHandle(windowHandle);
                if (window != null)
                    window.MouseWheel += Window_MouseWheel;
            }
        }

        public static MouseState GetState()
        {
            Control window = Control.FromHandle(windowHandle);
            // With no window set the position is in screen coordinates; unlike XNA, this stub's
            // Game never sets WindowHandle to its window.
            System.Drawing.Point position = window != null ? window.PointToClient(Control.MousePosition) : Control.MousePosition;
            MouseButtons buttons = Control.MouseButtons;
            return new MouseState
            {
                X = position.X,
                Y = position.Y,
                ScrollWheelValue = scrollWheelValue,
                LeftButton = Pressed(buttons, MouseButtons.Left),
                MiddleButton = Pressed(buttons, MouseButtons.Middle),
                RightButton = Pressed(buttons, MouseButtons.Right),
                XButton1 = Pressed(buttons, MouseButtons.XButton1),
                XButton2 = Pressed(buttons, MouseButtons.XButton2)
            };
        }

        private static ButtonState Pressed(MouseButtons buttons, MouseButtons button)
        {
            return (buttons & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }

        private static void Window_MouseWheel(object sender, MouseEventArgs e)
        {
            scrollWheelValue += e.Delta;
        }
    }
}
