/*
 * Hosts an XNA game inside a WPF user control. At run time it puts a Windows Forms control into
 * controlHost and starts a separate STA thread, which builds a WpfGame bound to that control and
 * runs the game loop there. Game stays null until that thread has built the game, so a read right
 * after construction can return null.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms.Integration;


namespace FxArchitect.Xna_3_1
{
    /// <summary>
    /// RenderSurface.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RenderSurface : System.Windows.Controls.UserControl
    {
        WpfGame game;
        System.Windows.Forms.Control renderControl;
        System.Threading.Thread gameThread;

        public WpfGame Game { get { return game; } }

        public RenderSurface()
        {
            InitializeComponent();
            // In the designer no control is hosted and no game thread starts.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Turned off because the game thread uses renderControl, which is created here on
                // the UI thread.
                System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
                this.renderControl = new System.Windows.Forms.Control { Dock = System.Windows.Forms.DockStyle.Fill };
                this.controlHost.Child = renderControl;
                this.gameThread = new System.Threading.Thread(Proc_GameThread);
                // A background thread ends with the program once the host window has closed.
                this.gameThread.IsBackground = true;
                this.gameThread.SetApartmentState(System.Threading.ApartmentState.STA);
                gameThread.Start();
            }
        }

        private void Proc_GameThread()
        {
            this.game = new WpfGame(renderControl);
            game.Run();
        }
    }
}
