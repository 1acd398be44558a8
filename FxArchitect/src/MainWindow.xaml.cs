/*
 * Hosts the effect editor's window. It waits for the render surface's game to create its graphics
 * device, then opens effects as FxInfo documents. Each effect is shown as a docked tab with a node
 * in the effect tree, and feeds one shared error list. Each FxInfo adds to and removes from that
 * list through its RaiseError and RemoveError events, and takes its tree node away through
 * Closing. New, Open, Save and Save As act on those documents, and New and Open do nothing until
 * the device is ready.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace FxArchitect
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared by every opened effect, and shown by the error list through ItemsSource; entries
        /// come and go only through the handlers attached in AddEffect.
        /// </summary>
        private ObservableCollection<XEffectErrorOrWarning> errors = new ObservableCollection<XEffectErrorOrWarning>();
        /// <summary>
        /// Set once by OnDeviceReady; while false, New and Open do nothing, because an FxInfo can't
        /// be built without the game's device.
        /// </summary>
        private bool deviceReady;

        public MainWindow()
        {
            InitializeComponent();
            errorList.ItemsSource = errors;

            // The render surface builds its game on its own thread. An FxInfo needs that game's
            // device, so the first effect is created once the device exists.
            SpinWait.SpinUntil(() => renderSurface.Game != null);
            // Both the event and the check below are needed, because the device may already exist
            // when the handler is attached, or appear later. Either path goes through the
            // dispatcher onto the UI thread, and OnDeviceReady ignores a second call, so the first
            // effect opens once.
            renderSurface.Game.GraphicsDeviceManager.DeviceCreated += (s, e) => Dispatcher.BeginInvoke((Action)OnDeviceReady);
            if (renderSurface.Game.GraphicsDevice != null)
                Dispatcher.BeginInvoke((Action)OnDeviceReady);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Stops the game loop with the window.
            if (renderSurface.Game != null)
                renderSurface.Game.Exit();

            base.OnClosed(e);
        }

        private void OnDeviceReady()
        {
            if (deviceReady)
                return;
            deviceReady = true;
            AddEffect(null);
        }

        private void AddEffect(string filename)
        {
            FxInfo fx = new FxInfo(renderSurface.Game, filename);
            // Errors raised while the constructor compiled the effect are already in its list.
            foreach (XEffectErrorOrWarning error in fx.Errors)
                errors.Add(error);
            // These handlers are attached only after the copy above, so the effect's later errors
            // reach the shared list without repeating the ones already copied.
            fx.RaiseError += errors.Add;
            fx.RemoveError += error => errors.Remove(error);
            fx.Closing += closing => effectTree.Items.Remove(closing.TreeViewRoot);

            effectTree.Items.Add(fx.TreeViewRoot);
            fx.Show(dockingManager);
            fx.Activate();
        }

        private FxInfo ActiveEffect
        {
            get
            {
                FxInfo fx = dockingManager.ActiveDocument as FxInfo;
                // A tab showing an included file stands for the effect that includes it, so saving
                // acts on that parent. This gives null when the active document is not an FxInfo.
                return fx != null && fx.IsInclude ? fx.FxParent : fx;
            }
        }

        private void DockingManager_ActiveDocumentChanged(object sender, EventArgs e)
        {
            FxInfo fx = dockingManager.ActiveDocument as FxInfo;
            if (fx != null)
                fx.ActivatePreview();
        }

        private void ErrorList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            XEffectErrorOrWarning error = errorList.SelectedItem as XEffectErrorOrWarning;
            if (error == null)
                return;
            // The effect that raised the error finds its location and returns the document to
            // bring forward, or null, in which case nothing changes.
            FxInfo document = error.Source.GoToErrorLocation(error);
            if (document != null)
            {
                document.Show(dockingManager);
                document.Activate();
            }
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (deviceReady)
                AddEffect(null);
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog d = new OpenFileDialog();
            d.CheckFileExists = true;
            d.Filter = "DirectX Effect|*.fx";
            // deviceReady is tested first, so the dialog doesn't even open before the device
            // exists.
            if (deviceReady && d.ShowDialog() == true)
                AddEffect(d.FileName);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            FxInfo effect = ActiveEffect;
            // With no effect document active, Save does nothing.
            if (effect != null)
                effect.SaveFiles();
        }

        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            FxInfo effect = ActiveEffect;
            SaveFileDialog d = new SaveFileDialog();
            d.DefaultExt = ".fx";
            d.Filter = "DirectX Effect|*.fx";
            // The dialog opens only when an effect is active; cancelling it saves nothing.
            if (effect != null && d.ShowDialog() == true)
                effect.SaveFiles(d.FileName);
        }
    }
}
