/*
 * Runs the main window of an HLSL effect editor: an AvalonEdit text editor whose text is compiled
 * into a Direct3D effect and drawn by an XNA game running on its own thread inside a hosted
 * Windows Forms control. Every text change queues CompileEffect on the window's dispatcher;
 * compile errors and warnings fill an observable list, and successful bytecode is handed to the
 * graphics resource manager, which reports each new effect back through OnEffectCreated to refill
 * the technique list. Hovering over a scalar declaration opens a slider that rewrites the value in
 * the text and recompiles. Sampler and texture controls read and write per-register state through
 * the same graphics manager, which stays null until the game thread has created it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Threading;
using System.Globalization;

#region AvalonEdit References
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Folding;
#endregion

#region Graphics References
using Microsoft.Xna.Framework.Graphics;
#endregion

#region File I/O
using System.IO;
using System.Xml;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
#endregion

namespace Effect_Architect
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class Window1 : System.Windows.Window, IEffectLogger
    {
        #region Member Fields

        private const string WindowTitle = "Effect Architect by J. Doe (jdoe@mail.example)";
        private const string TextureFilePattern = "Texture Formats|*.png;*.jpg;*.dds;*.gif;*.tga;*.bmp;*.hdr;*.pfm;*.ppm";
        private const string FileHighlightingDefinition = "ShaderArchitect.hlsl.xshd";
        private const string FileDefaultShader = "DefaultShader.fx";

        private const string ErrorUnableToFindEmbedResource = "Unable to find embedded resource '{0}'.";

        /// <summary>
        /// Windows Forms control hosted in formHost; the game thread renders into it, so its handle
        /// crosses threads.
        /// </summary>
        private System.Windows.Forms.Control renderControl;

        private Thread gameThread;
        /// <summary>
        /// Set on the game thread, so the UI thread sees null here until Proc_GameThread has run
        /// its first line.
        /// </summary>
        private FormGame game;
        /// <summary>
        /// Also assigned on the game thread; the UI code that reads it assumes it is already set,
        /// except CompileEffect, which checks for null.
        /// </summary>
        private GraphicsResourceManager graphicsManager;

        private TextEditor textEditor;
        /// <summary>
        /// Bound as the ItemsSource of the errors list box, so adding or clearing entries updates
        /// the list on screen.
        /// </summary>
        private ObservableCollection<ErrorsAndWarningInfo> errorsAndWarnings;

        private FoldingManager foldingManager;
        private AbstractFoldingStrategy foldingStrategy;
        private IHighlightingDefinition hlslHighlighting;
        private string defaultShader;
        /// <summary>
        /// Path used by Save; empty until a file is opened or first saved, which makes Save ask for
        /// a path.
        /// </summary>
        private string currentFilename;

        /// <summary>
        /// Result of the latest compile; hovering opens the tweaker only while this is true, so the
        /// text it matches against has compiled.
        /// </summary>
        private bool shaderCompileSuccess;

        private Slider tweakSlider;
        private DispatcherTimer tweakTimer;
        /// <summary>
        /// Text offset of the number the slider rewrites; together with tweakLength it marks the
        /// exact span that is replaced.
        /// </summary>
        private int tweakIndex;
        /// <summary>
        /// Length of the value text now in the document, updated after each write so the next
        /// replacement removes exactly what the last one inserted.
        /// </summary>
        private int tweakLength;

        /// <summary>
        /// Default height of the errors and warnings panel.
        /// </summary>
        private double errorsAndWarningsHeight = 100;

        /// <summary>
        /// The length of time to wait when hovering over an editor field
        /// for the tweaker interface.
        /// </summary>
        private TimeSpan tweakerTimeout = TimeSpan.FromSeconds(2.0);

        /// <summary>
        /// Value in which to control the range of int tweaking.
        /// </summary>
        private int intTweakRange = 20;

        /// <summary>
        /// Value in which to control the range of float tweaking.
        /// </summary>
        private float floatTweakRange = 0.25f;

        #endregion

        #region Properties

        /// <summary>
        /// The control the game renders into.
        /// </summary>
        public System.Windows.Forms.Control RenderControl
        {
            get { return renderControl; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Fills the sampler combo boxes, starts the game thread, builds the editor and the
        /// tweaker, then queues a first compile.
        /// </summary>
        public Window1()
        {
            InitializeComponent();

            #region Initialize SamplerStateBlock UI
            // Fills the MagFilter, MinFilter, MipFilter, and Address combobox controls with the
            // available texture filters and address modes.
            Array textureFilters = Enum.GetValues(typeof(TextureFilter));
            Array textureAddresses = Enum.GetValues(typeof(TextureAddressMode));

            // Enum.GetValues returns members sorted by value, so each combo lists filters and
            // address modes in enum order, and the index conversions below rely on that order.
            foreach (TextureFilter filter in textureFilters)
            {
                cbMagFilter.Items.Add(filter);
                cbMinFilter.Items.Add(filter);
                cbMipFilter.Items.Add(filter);
            }

            foreach (TextureAddressMode address in textureAddresses)
            {
                cbAddressU.Items.Add(address);
                cbAddressV.Items.Add(address);
                cbAddressW.Items.Add(address);
            }
            #endregion

            // The editor must exist before the compile queued below, since CompileEffect reads the
            // document text and the error list.
            InitializeGame();
            InitializeTextEditor();
            InitializeTweaker();

            // Queued rather than called, so the first compile runs on the dispatcher once the
            // constructor has returned.
            this.Dispatcher.BeginInvoke((Action)CompileEffect);
        }

        /// <summary>
        /// Creates the hosted render control and starts the game thread that draws into it.
        /// </summary>
        private void InitializeGame()
        {
            // Cross-thread checks are disabled because the game thread accesses the render control.
            System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false; 

            renderControl = new System.Windows.Forms.Control();
            renderControl.Dock = DockStyle.Fill;
            formHost.Child = renderControl;

            // The fields game and graphicsManager are assigned on this thread, so they can still
            // be null when the UI thread first runs code that uses them. As a background thread it
            // ends with the program, even when the window closes before game is assigned.
            gameThread = new Thread(this.Proc_GameThread);
            gameThread.IsBackground = true;
            // XNA and the Windows Forms control it drives need a single-threaded apartment.
            gameThread.SetApartmentState(ApartmentState.STA);
            gameThread.Start();
        }

        private void Proc_GameThread()
        {
            // Everything from here runs on the game thread; game.Run blocks until the game exits.
            game = new FormGame(renderControl);
            graphicsManager = new GraphicsResourceManager(game);
            graphicsManager.EffectCreated += OnEffectCreated;
            game.Components.Add(graphicsManager);
            // Compiles that ran before graphicsManager was assigned handed over no code.
            this.Dispatcher.BeginInvoke((Action)CompileEffect);

            // Subscribed after the graphics manager is added, so the handler below can read
            // sampler state from it.
            game.GraphicsDeviceManager.DeviceCreated += GraphicsDeviceManager_DeviceCreated;

            // Lets the game reach back into this window through IEffectLogger and the
            // RenderControl property.
            game.EditorWindow = this;
            game.Run();
        }

        /// <summary>
        /// Marshals UpdateRenderStates onto the window's dispatcher because it touches WPF
        /// controls.
        /// </summary>
        void GraphicsDeviceManager_DeviceCreated(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)UpdateRenderStates);
        }

        /// <summary>
        /// Rebuilds the sampler register list as "register(ps, s0)" to "register(ps, sN-1)", then
        /// selects register 0, which loads its state into the controls.
        /// </summary>
        private void UpdateRenderStates()
        {
            cbSamplerIndex.Items.Clear();
            
            // With a SamplerStateCount of 16 this adds "register(ps, s0)" through "register(ps,
            // s15)".
            for (int count = graphicsManager.SamplerStateCount, i = 0; i < count; i++)
            {
                cbSamplerIndex.Items.Add(string.Format("register(ps, s{0})", i));

                if (i == cbSamplerIndex.SelectedIndex)
                {
                    SamplerStateBlock block = graphicsManager.GetSamplerStatePS(i);
                    // Address combo index is the enum value minus one, matching the +1 used when
                    // the address handlers write back.
                    cbAddressU.SelectedIndex = (int)block.AddressU - 1;
                    cbAddressV.SelectedIndex = (int)block.AddressV - 1;
            	    cbAddressW.SelectedIndex = (int)block.AddressW - 1;

                    // Filter values above Anisotropic are shifted down by two so they map onto
                    // contiguous list positions; the filter handlers reverse this when writing
                    // back.
                    cbMagFilter.SelectedIndex = (int)block.MagFilter - (block.MagFilter > TextureFilter.Anisotropic ? 2 : 0);
                    cbMinFilter.SelectedIndex = (int)block.MinFilter - (block.MinFilter > TextureFilter.Anisotropic ? 2 : 0);
                    cbMipFilter.SelectedIndex = (int)block.MipFilter - (block.MipFilter > TextureFilter.Anisotropic ? 2 : 0);
                }
            }

            cbSamplerIndex.SelectedIndex = 0;
        }

        /// <summary>
        /// Ends the game loop so the game thread can return; if the game was never created only the
        /// window closes.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (game != null)
                game.Exit();

            base.OnClosed(e);
        }

        #endregion

        #region IEffectLogger Methods

        /// <summary>
        /// Clears the errors and warnings list box.
        /// </summary>
        public void ClearLog()
        {
            errorsAndWarnings.Clear();
        }

        /// <summary>
        /// Logs a warning to the error and warnings list box.
        /// </summary>
        /// <param name="fileName">The file where the warning came from.</param>
        /// <param name="lineAndColumn">The line:column representation of where the error occurred.</param>
        /// <param name="message">The warning message.</param>
        /// <param name="site">The site at which this warning was called.</param>
        public void LogWarning(string fileName, string lineAndColumn, string message, string site)
        {
            // lineAndColumn is expected as "line,column"; a value without a comma makes
            // lineColumn[1] throw.
            if (lineAndColumn != null)
            {
                string[] lineColumn = lineAndColumn.Split(',');
                errorsAndWarnings.Add(new ErrorsAndWarningInfo(
                    message ?? string.Empty, lineColumn[0], lineColumn[1], site, false));
            }
            else
            {
                errorsAndWarnings.Add(new ErrorsAndWarningInfo(message ?? string.Empty,
                    string.Empty, string.Empty, site, false));
            }
        }

        #endregion

        #region Editor Event Handlers

        /// <summary>
        /// Restores the height saved when the panel was last collapsed, 100 on first expand.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            rootGrid.RowDefinitions[1].Height = new GridLength(errorsAndWarningsHeight);
        }

        /// <summary>
        /// Saves the row's current height before shrinking it to 30, so resizing by the user
        /// survives a collapse and expand.
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            errorsAndWarningsHeight = rootGrid.RowDefinitions[1].Height.Value;
            rootGrid.RowDefinitions[1].Height = new GridLength(30);
        }

        /// <summary>
        /// Loading replaces the editor text, which raises TextChanged and so recompiles the opened
        /// file.
        /// </summary>
        private void openFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog diag = new Microsoft.Win32.OpenFileDialog();
            diag.CheckFileExists = true;
            diag.Filter = "Direct3D Effect Files |*.fx";
            if (diag.ShowDialog() == true)
            {
                currentFilename = diag.FileName;
                textEditor.Load(currentFilename);
            }
        }

        /// <summary>
        /// Asks for a path only on the first save; later saves overwrite currentFilename without a
        /// prompt.
        /// </summary>
        private void saveFile_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(currentFilename))
            {
                Microsoft.Win32.SaveFileDialog diag = new Microsoft.Win32.SaveFileDialog();
                diag.DefaultExt = ".fx";
                if (diag.ShowDialog() == true)
                    currentFilename = diag.FileName;
                else
                    return;
            }

            textEditor.Save(currentFilename);
        }

        #region Running the Tweaker

        /// <summary>
        /// Builds the slider once and reuses it; it is shown by inserting it into dpTextEditor and
        /// hidden by removing it, and its Parent tells the other handlers whether it is shown.
        /// </summary>
        private void InitializeTweaker()
        {
            tweakSlider = new Slider();
            tweakSlider.IsSnapToTickEnabled = true;
            tweakSlider.Background = Brushes.Gray;
            tweakSlider.Orientation = System.Windows.Controls.Orientation.Vertical;
            tweakSlider.VerticalAlignment = VerticalAlignment.Stretch;
            tweakSlider.Width = 26;

            tweakSlider.MouseEnter += this.tweakSlider_MouseEnter;
            tweakSlider.MouseLeave += this.tweakSlider_MouseLeave;
            tweakSlider.GotMouseCapture += this.tweakSlider_GotMouseCapture;
            tweakSlider.LostMouseCapture += this.tweakSlider_LostMouseCapture;
            tweakSlider.ValueChanged += this.tweakSlider_ValueChanged;

            // The timer starts stopped; each Start after a Stop restarts the full two-second wait
            // before tweakTimer_Tick hides the slider.
            tweakTimer = new DispatcherTimer(tweakerTimeout,
                DispatcherPriority.Normal, this.tweakTimer_Tick, this.Dispatcher);
        }

        /// <summary>
        /// Configures and shows the slider for one matched declaration; only single values of type
        /// int, uint, float, half or bool are handled, and any other match returns without showing
        /// anything.
        /// </summary>
        private void OpenTweaker(System.Windows.Point mousePosition, int offset, Match match)
        {
            Group type = match.Groups["Type"];
            Group value = match.Groups["Value"];
            Group rows = match.Groups["Rows"];
            Group columns = match.Groups["Columns"];

            // Declarations without an initial value have nothing to tweak.
            if (string.IsNullOrEmpty(value.Value))
                return;

            // Vector and matrix declarations carry Rows or Columns and are skipped, since one
            // slider edits only one number.
            if (rows.Length > 0 || columns.Length > 0)
                return;

            // The span of the value text in the document, later replaced by the slider's value.
            tweakIndex = value.Index;
            tweakLength = value.Length;
            // The previous declaration's match is dropped first, so setting the new range and
            // value writes nothing back into the text.
            tweakSlider.Tag = null;

            // Lower-cased and trimmed, so "Float " and "float" choose the same branch; the three
            // type checks below are exclusive, so at most one branch runs.
            string typeLowerTrim = type.Value.ToLower().Trim();
            int valueInt;
            if ((typeLowerTrim == "int" || typeLowerTrim == "uint") && int.TryParse(value.Value, out valueInt))
            {
                // With intTweakRange 20 and a value of 5 the slider runs from -5 to 15 in steps of
                // 1.
                tweakSlider.Minimum = valueInt - (intTweakRange / 2);
                tweakSlider.Maximum = valueInt + (intTweakRange / 2);
                tweakSlider.Value = valueInt;
                tweakSlider.TickFrequency = 1;
                tweakSlider.IsSnapToTickEnabled = true;
                tweakSlider.Tag = match;

                dpTextEditor.Children.Insert(0, tweakSlider);
                tweakTimer.Start();
            }

            float valueFloat;
            // The second parse strips an HLSL suffix, so "0.5f" also reads as 0.5; parsing uses
            // the invariant culture to match HLSL's '.' separator.
            if ((typeLowerTrim == "float" || typeLowerTrim == "half") 
                && (float.TryParse(value.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out valueFloat) || float.TryParse(value.Value.TrimEnd('f', 'F'), NumberStyles.Float, CultureInfo.InvariantCulture, out valueFloat)))
            {
                // With floatTweakRange 0.25 and a value of 0.5 the slider runs from 0.375 to
                // 0.625, with ticks every 0.025 but no snapping.
                tweakSlider.Minimum = valueFloat - (floatTweakRange / 2.0f);
                tweakSlider.Maximum = valueFloat + (floatTweakRange / 2.0f);
                tweakSlider.Value = valueFloat;
                tweakSlider.TickFrequency = (floatTweakRange / 10);
                tweakSlider.IsSnapToTickEnabled = false;
                tweakSlider.Tag = match;

                dpTextEditor.Children.Insert(0, tweakSlider);
                tweakTimer.Start();
            }

            bool valueBool;
            if ((typeLowerTrim == "bool") && (bool.TryParse(value.Value, out valueBool)))
            {
                // Booleans map to 0 and 1, with snapping so the slider only rests on those two
                // values.
                tweakSlider.Minimum = 0;
                tweakSlider.Maximum = 1;
                tweakSlider.Value = valueBool ? 1 : 0;
                tweakSlider.TickFrequency = 1;
                tweakSlider.IsSnapToTickEnabled = true;
                tweakSlider.Tag = match;

                dpTextEditor.Children.Insert(0, tweakSlider);
                tweakTimer.Start();
            }
       }

        /// <summary>
        /// Replaces the span as one document update, then recompiles so the render shows the new
        /// value.
        /// </summary>
        private void TweakTextReplacement(int index, int length, string text)
        {
            textEditor.Document.BeginUpdate();
            textEditor.Document.Replace(index, length, text);
            textEditor.Document.EndUpdate();

            // The replacement also raises TextChanged, which queues a further compile.
            CompileEffect();
        }

        /// <summary>
        /// Writes the slider value back into the text in the form the declaration's type needs.
        /// </summary>
        void tweakSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Stopped while writing so the slider is not hidden mid-drag; it is restarted at the
            // end of the handler.
            tweakTimer.Stop();

            Match match = tweakSlider.Tag as Match;
            if (match != null)
            {
                string typeLowerTrim = match.Groups["Type"].Value.ToLower().Trim();
                string str;

                switch (typeLowerTrim)
                {
                    case "int":
                    case "uint":   
                        // Truncation drops the fraction, so 7.9 on the slider writes "7".
                        str = Math.Truncate(tweakSlider.Value).ToString();
                        // The index and length are read now, when the call is queued, so
                        // tweakLength can be updated right after without affecting this
                        // replacement.
                        this.textEditor.Dispatcher.BeginInvoke((Action<int, int, string>)TweakTextReplacement, tweakIndex, tweakLength, str);
                        // For example, moving from 9 to 10 replaces one character with two, so the
                        // next write must remove two.
                        tweakLength = str.Length;
                        break;

                    case "float":
                    case "half":
                        // Rounded to 7 decimal places so the text written back has a bounded
                        // length, and written with a '.' as HLSL reads it.
                        str = Math.Round(tweakSlider.Value, 7).ToString(CultureInfo.InvariantCulture);
                        this.textEditor.Dispatcher.BeginInvoke((Action<int, int, string>)TweakTextReplacement, tweakIndex, tweakLength, str);
                        tweakLength = str.Length;
                        break;

                    case "bool":
                        // Written lower-case because HLSL spells the literals "true" and "false".
                        str = tweakSlider.Value != 0 ? bool.TrueString.ToLower() : bool.FalseString.ToLower();
                        this.textEditor.Dispatcher.BeginInvoke((Action<int, int, string>)TweakTextReplacement, tweakIndex, tweakLength, str);
                        tweakLength = str.Length;
                        break;
                }
            }

            tweakTimer.Start();
        }

        /// <summary>
        /// Leaving the slider starts the countdown to hide it.
        /// </summary>
        void tweakSlider_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            tweakTimer.Start();
        }

        /// <summary>
        /// Hovering over the slider keeps it open.
        /// </summary>
        void tweakSlider_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            tweakTimer.Stop();
        }

        /// <summary>
        /// Dragging keeps the slider open even if the pointer moves off it.
        /// </summary>
        void tweakSlider_GotMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            tweakTimer.Stop();
        }

        /// <summary>
        /// After a drag ends, the range is recentred on the new value so the next drag can move
        /// another half range in either direction; bool keeps its fixed 0 to 1 range.
        /// </summary>
        void tweakSlider_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Match match = tweakSlider.Tag as Match;
            if (match != null)
            {
                string typeLowerTrim = match.Groups["Type"].Value.ToLower().Trim();

                switch (typeLowerTrim)
                {
                    case "int":
                    case "uint":
                        // Releasing at 15 with intTweakRange 20 gives a new range of 5 to 25.
                        tweakSlider.Minimum = tweakSlider.Value - (intTweakRange / 2);
                        tweakSlider.Maximum = tweakSlider.Value + (intTweakRange / 2);
                        break;

                    case "float":
                    case "half":
                        tweakSlider.Minimum = tweakSlider.Value - (floatTweakRange / 2.0f);
                        tweakSlider.Maximum = tweakSlider.Value + (floatTweakRange / 2.0f);
                        break;
                }
            }

            // If the pointer is still over the slider the countdown starts only when MouseLeave
            // fires.
            if (!tweakSlider.IsMouseOver)
                tweakTimer.Start();
        }

        /// <summary>
        /// Hides the slider only when the pointer is off it; otherwise the timer keeps running and
        /// checks again each interval.
        /// </summary>
        void tweakTimer_Tick(object obj, EventArgs args)
        {
            if (!tweakSlider.IsMouseOver)
            {
                dpTextEditor.Children.Remove(tweakSlider);
                tweakTimer.Stop();
            }
        }

        #endregion

        #endregion

        #region Editor Initialization

        /// <summary>
        /// Builds the editor, its highlighting and default text, its event wiring and folding, and
        /// binds the error list; all of this must precede the first compile.
        /// </summary>
        private void InitializeTextEditor()
        {
            errorsAndWarnings = new ObservableCollection<ErrorsAndWarningInfo>();
            
            lbErrorsAndWarnings.ItemsSource = errorsAndWarnings;

            // The highlighting definition is read from resource bytes held in memory rather than
            // from a file.
            using (Stream s = new MemoryStream(Effect_Architect.Resources.hlsl_Direct3D9))
            {
                if (s == null)
                    throw new InvalidOperationException(string.Format(
                        ErrorUnableToFindEmbedResource, FileHighlightingDefinition));

                using (XmlReader reader = new XmlTextReader(s))
                    hlslHighlighting = HighlightingLoader.Load(reader, HighlightingManager.Instance);
            }

            using (Stream s = new MemoryStream(Effect_Architect.Resources.DefaultShader))
            {
                if (s == null)
                    throw new InvalidOperationException(string.Format(
                        ErrorUnableToFindEmbedResource, FileDefaultShader));

                using (StreamReader reader = new StreamReader(s))
                    defaultShader = reader.ReadToEnd();
            }

            textEditor = new TextEditor();
            textEditor.Foreground = Brushes.White;
            textEditor.Background = new SolidColorBrush(new System.Windows.Media.Color() { A = 255, R = 32, G = 32, B = 32 });
            textEditor.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            textEditor.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            // Setting Text here raises no compile because the TextChanged handler is attached only
            // further down.
            textEditor.Text = defaultShader ?? string.Empty;

            textEditor.SyntaxHighlighting = hlslHighlighting;

            textEditor.TextArea.TextEntering += TextArea_TextEntering;
            textEditor.TextArea.TextEntered += TextArea_TextEntered;
            textEditor.TextChanged += this.textEditor_TextChanged;
            textEditor.MouseHover += this.textEditor_MouseHover;

            dpTextEditor.Children.Add(textEditor);

            // Folds are recomputed from the document every two seconds by the timer below rather
            // than on each keystroke.
            foldingManager = FoldingManager.Install(textEditor.TextArea);
            foldingStrategy = new HLSLFoldingStrategy();

            DispatcherTimer foldingUpdateTimer = new DispatcherTimer();
            foldingUpdateTimer.Interval = TimeSpan.FromSeconds(2);
            foldingUpdateTimer.Tick +=
                delegate {
                    if (foldingStrategy != null) {
                        foldingStrategy.UpdateFoldings(foldingManager, textEditor.Document);
                    }
            };
            foldingUpdateTimer.Start();
        }

        /// <summary>
        /// Compiles the whole document, refreshes the error list and panel colour, and passes
        /// bytecode to the graphics manager on success.
        /// </summary>
        private void CompileEffect()
        {
            // Warnings arrive during the compile through LogWarning, so the list is cleared first
            // to show only this compile's messages.
            errorsAndWarnings.Clear();
            expErrorsAndWarnings.Background = null;

            try
            {
                // The include root is the directory shown on btnIncludeRoot, set by
                // btnIncludeRoot_Click.
                var bData = XEffectCompiler.Compile(textEditor.Document.Text, this, btnIncludeRoot.Content as string);
                shaderCompileSuccess = true;

                // Copies the compiled bytecode out of the compiler's buffer. Setting EffectCode
                // hands the code to the graphics manager, which creates the effect; until the game
                // thread has made it, the compile it queues then hands the code over.
                byte[] code = new byte[(int)bData.BufferSize];
                bData.Data.Read(code, 0, code.Length);
                if (graphicsManager != null)
                    graphicsManager.EffectCode = code;

                // Success with warnings turns the panel yellow; a failed compile turns it red
                // below.
                if (errorsAndWarnings.Count > 0)
                    expErrorsAndWarnings.Background = Brushes.Yellow;
            }
            catch (InvalidEffectException ex)
            {
                shaderCompileSuccess = false;
                // The failing compile's location arrives as "line,column"; it becomes an error
                // entry with IsError true.
                if (ex.LineAndColumn != null)
                {
                    string[] lineColumn = ex.LineAndColumn.Split(',');
                    errorsAndWarnings.Add(new ErrorsAndWarningInfo(
                        ex.Message ?? string.Empty, lineColumn[0], lineColumn[1], ex.Filename, true));
                }
                else
                {
                    errorsAndWarnings.Add(new ErrorsAndWarningInfo(ex.Message ?? string.Empty,
                        string.Empty, string.Empty, ex.Filename, true));
                }

                expErrorsAndWarnings.Background = Brushes.Red;
            }
        }

        #endregion

        #region Editor Events

        /// <summary>
        /// Handles the event for hovering above the text for a value tweaking option.
        /// </summary>
        private void textEditor_MouseHover(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The hover does nothing while the slider is already shown.
            if (tweakSlider.Parent == null)
            {
                Point mousePosition = e.GetPosition(textEditor);
                TextViewPosition? textViewPosition = textEditor.GetPositionFromPoint(mousePosition);
                if (!textViewPosition.HasValue)
                    return;

                // Converts the hovered visual position into a character offset so it can be
                // compared with regex match positions.
                int offset = textEditor.Document.GetOffset(textViewPosition.Value.Location);

                this.Title = WindowTitle;

                // Variables are matched against the full text each hover; the tweaker opens only
                // for the match whose span strictly contains the hovered offset.
                if (shaderCompileSuccess && textEditor.ToolTip == null)
                {
                    MatchCollection variables = RegexHelper.GetVariables(textEditor.Text);
                    foreach (Match match in variables)
                    {
                        if (match.Index < offset && match.Index + match.Length > offset)
                        {
                            OpenTweaker(mousePosition, offset, match);
                        }
                    }
                }
            }
        }

        private void TextArea_TextEntering(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
        }

        private void TextArea_TextEntered(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// Queued so each edit recompiles after the current input has been handled.
        /// </summary>
        private void textEditor_TextChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)CompileEffect);
        }

        #endregion

        #region Errors and Warnings

        /// <summary>
        /// Double-clicking an entry selects the character at its reported line and column in the
        /// editor.
        /// </summary>
        private void lbErrorsAndWarnings_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
                return;

            int index = lbErrorsAndWarnings.SelectedIndex;
            if (index >= 0 && index < errorsAndWarnings.Count)
            {
                ErrorsAndWarningInfo error = errorsAndWarnings[index];
                // Only the root text is shown, so an error from an included file selects nothing.
                if (!string.IsNullOrEmpty(error.Line) && error.Site == "root")
                {
                    // Line and Column are strings from the compiler; AvalonEdit's GetOffset counts
                    // both from 1.
                    int line = int.Parse(error.Line);
                    int column = int.Parse(error.Column);
                    int selectionStart = textEditor.Document.GetOffset(line, column);
                    textEditor.Select(selectionStart, 1);
                }
            }
        }

        #endregion

        #region Document Option Events

        /// <summary>
        /// Handles both check and uncheck, reading the current state; a null state counts as off.
        /// </summary>
        private void WordWrap_Checked(object sender, RoutedEventArgs e)
        {
            textEditor.WordWrap = wordWrap.IsChecked ?? false;
        }

        private void LineNumbers_Checked(object sender, RoutedEventArgs e)
        {
            textEditor.ShowLineNumbers = lineNumbers.IsChecked ?? false;
        }

        #endregion

        #region Graphics Events

        /// <summary>
        /// Rebuilds the technique list for a new effect, keeping the previously active technique
        /// when the new effect still has one by that name.
        /// </summary>
        private void OnEffectCreated(Microsoft.Xna.Framework.Graphics.Effect effect)
        {
            // Skipped while the slider is shown, so tweaking does not reset the technique list.
            if (tweakSlider.Parent != null)
                return;

            string currentTechnique = graphicsManager.ActiveTechniqueName;
            string[] techniques = new string[effect.Techniques.Count];
            int selectIndex = 0;

            // If the active technique was "Blur" and the new techniques are "Plain" and "Blur",
            // selectIndex becomes 1; with no match it stays 0.
            for (int i = 0; i < effect.Techniques.Count; i++)
            {
                techniques[i] = effect.Techniques[i].Name;

                if (techniques[i] == currentTechnique)
                    selectIndex = i;
            }

            // An effect with no techniques leaves no active technique.
            graphicsManager.ActiveTechniqueName = techniques.Length > 0 ? techniques[selectIndex] : null;

            // The combo box is filled on the window's dispatcher with the names gathered here.
            this.Dispatcher.BeginInvoke((Action<string[], int>)UpdateTechniques, techniques, selectIndex);
        }

        /// <summary>
        /// Clearing and reselecting raises SelectionChanged, whose handler writes the selected name
        /// back to the graphics manager.
        /// </summary>
        private void UpdateTechniques(string[] techniques, int index)
        {
            cbSelectedTechnique.Items.Clear();
            for (int i = 0; i < techniques.Length; i++)
                cbSelectedTechnique.Items.Add(techniques[i]);
            cbSelectedTechnique.SelectedIndex = index;
        }

        private void UpdateParameters()
        {
        }

        /// <summary>
        /// Builds a group box for a parameter; only scalar bool, int and float parameters get a
        /// text box showing their current value.
        /// </summary>
        private void CreateControlForParameter(EffectParameter parameter)
        {
            System.Windows.Controls.GroupBox groupBox = new System.Windows.Controls.GroupBox();
            groupBox.Header = parameter.Name;
            groupBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            groupBox.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            if (parameter.ParameterClass == EffectParameterClass.Scalar)
            {
                System.Windows.Controls.TextBox box = new System.Windows.Controls.TextBox();
                box.Name = parameter.Name;
                // The text box keeps its parameter in Tag so a change handler can reach it.
                box.Tag = parameter;

                if (parameter.ParameterType == EffectParameterType.Bool)
                    box.Text = parameter.GetValueBoolean().ToString();
                else if (parameter.ParameterType == EffectParameterType.Int32)
                    box.Text = parameter.GetValueInt32().ToString();
                else if (parameter.ParameterType == EffectParameterType.Single)
                    box.Text = parameter.GetValueSingle().ToString();

                box.TextChanged += OnEffectParameterValueChanged;

                groupBox.Content = box;
            }
        }

        private void OnEffectParameterValueChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// A cleared list gives a null SelectedItem, which is passed on as a null technique name.
        /// </summary>
        private void cbSelectedTechnique_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            graphicsManager.ActiveTechniqueName = cbSelectedTechnique.SelectedItem as string;
        }

        #endregion

        #region Sampler State Events

        /// <summary>
        /// Loads the selected register's address modes, filters and texture name into the controls,
        /// using the same index conversions as UpdateRenderStates.
        /// </summary>
        private void cbSamplerIndex_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SamplerStateBlock block = graphicsManager.GetSamplerStatePS(cbSamplerIndex.SelectedIndex);
            // Each assignment that changes a combo's index raises that combo's handler, which
            // writes the same value back to the register.
            cbAddressU.SelectedIndex = (int)block.AddressU - 1;
            cbAddressV.SelectedIndex = (int)block.AddressV - 1;
            cbAddressW.SelectedIndex = (int)block.AddressW - 1;

            cbMagFilter.SelectedIndex = (int)block.MagFilter - (block.MagFilter > TextureFilter.Anisotropic ? 2 : 0);
            cbMinFilter.SelectedIndex = (int)block.MinFilter - (block.MinFilter > TextureFilter.Anisotropic ? 2 : 0);
            cbMipFilter.SelectedIndex = (int)block.MipFilter - (block.MipFilter > TextureFilter.Anisotropic ? 2 : 0);
            
            // A register with no texture shows "None".
            Texture2D texture = graphicsManager.GetTexturePS(cbSamplerIndex.SelectedIndex);
            btnTexture.Content = texture != null ? texture.Name : "None";
        }

        /// <summary>
        /// Reads the register's current block, changes one field and stores it back, so the other
        /// fields are kept.
        /// </summary>
        private void cbMinFilter_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SamplerStateBlock block = graphicsManager.GetSamplerStatePS(cbSamplerIndex.SelectedIndex);
            // Reverses the shift made when reading: list indices above 3 get the value of Linear
            // added to return to the enum value.
            block.MinFilter = (TextureFilter)(cbMinFilter.SelectedIndex + (cbMinFilter.SelectedIndex > 3 ? (int)TextureFilter.Linear : 0));
            graphicsManager.SetSamplerStatePS(block, cbSamplerIndex.SelectedIndex);
        }

        private void cbMagFilter_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SamplerStateBlock block = graphicsManager.GetSamplerStatePS(cbSamplerIndex.SelectedIndex);
            block.MagFilter = (TextureFilter)(cbMagFilter.SelectedIndex + (cbMagFilter.SelectedIndex > 3 ? (int)TextureFilter.Linear : 0));
            
            graphicsManager.SetSamplerStatePS(block, cbSamplerIndex.SelectedIndex);
        }

        private void cbMipFilter_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SamplerStateBlock block = graphicsManager.GetSamplerStatePS(cbSamplerIndex.SelectedIndex);
            block.MipFilter = (TextureFilter)(cbMipFilter.SelectedIndex + (cbMipFilter.SelectedIndex > 3 ? (int)TextureFilter.Linear : 0));
            graphicsManager.SetSamplerStatePS(block, cbSamplerIndex.SelectedIndex);

        }

        private void cbAddressU_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SamplerStateBlock block = graphicsManager.GetSamplerStatePS(cbSamplerIndex.SelectedIndex);
            // Address list index plus one is the enum value, the reverse of the minus one used
            // when reading.
            block.AddressU = (TextureAddressMode)(cbAddressU.SelectedIndex + 1);
            graphicsManager.SetSamplerStatePS(block, cbSamplerIndex.SelectedIndex);
        }

        private void cbAddressV_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SamplerStateBlock block = graphicsManager.GetSamplerStatePS(cbSamplerIndex.SelectedIndex);
            block.AddressV = (TextureAddressMode)(cbAddressV.SelectedIndex + 1);
            graphicsManager.SetSamplerStatePS(block, cbSamplerIndex.SelectedIndex);
        }

        private void cbAddressW_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SamplerStateBlock block = graphicsManager.GetSamplerStatePS(cbSamplerIndex.SelectedIndex);
            block.AddressW = (TextureAddressMode)(cbAddressW.SelectedIndex + 1);
            graphicsManager.SetSamplerStatePS(block, cbSamplerIndex.SelectedIndex);
        }

        #endregion

        #region Texture Events

        /// <summary>
        /// Loads the chosen image into the texture slot of the selected sampler register and shows
        /// its full path on the button.
        /// </summary>
        private void btnTexture_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog diag = new Microsoft.Win32.OpenFileDialog();
            diag.CheckFileExists = true;
            diag.Filter = TextureFilePattern;
            if (diag.ShowDialog() == true)
            {
                graphicsManager.LoadTexture(diag.FileName, cbSamplerIndex.SelectedIndex);
                btnTexture.Content = diag.FileName;
            }
        }

        /// <summary>
        /// Any file may be picked; only its directory is kept and becomes the include root for
        /// later compiles.
        /// </summary>
        private void btnIncludeRoot_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog diag = new Microsoft.Win32.OpenFileDialog();

            if (diag.ShowDialog() == true)
            {
                FileInfo info = new FileInfo(diag.FileName);
                btnIncludeRoot.Content = info.Directory.FullName;
            }
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// An entry of the errors and warnings list.
        /// </summary>
        private struct ErrorsAndWarningInfo
        {
            /// <summary>
            /// Produces text such as "Error @ root (12, 5) - message"; NoLineFormat omits the
            /// parenthesised location.
            /// </summary>
            private const string ErrorFormat = "{0} @ {1} ({2}, {3}) - {4}";
            private const string NoLineFormat = "{0} @ {1} - {2}";

            private string description;
            private string line;
            private string column;
            private string site;

            /// <summary>
            /// True for compile errors and false for warnings from LogWarning; it picks the "Error"
            /// or "Warning" label.
            /// </summary>
            public bool IsError;

            public string Description
            {
                get { return description; }
            }

            public string Line
            {
                get { return line; }
            }

            public string Column
            {
                get { return column; }
            }

            public string Site
            {
                get { return site; }
            }

            /// <summary>
            /// Line and column are stored as strings, empty when the compiler reported no location.
            /// </summary>
            public ErrorsAndWarningInfo(string description, string line, string column, string site, bool isError)
            {
                this.description = description;
                this.line = line;
                this.column = column;
                this.site = site;
                IsError = isError;
            }

            /// <summary>
            /// Used for display in the list box; an entry with an empty line prints without a
            /// location.
            /// </summary>
            public override string ToString()
            {
                string kind = IsError ? "Error" : "Warning";

                if (!string.IsNullOrEmpty(line))
                    return string.Format(ErrorFormat, kind, site ?? string.Empty, line, column, description);

                return string.Format(NoLineFormat, kind, site ?? string.Empty, description);
            }
        }

        #endregion
    }
}
