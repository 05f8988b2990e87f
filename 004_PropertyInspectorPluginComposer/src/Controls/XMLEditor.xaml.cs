using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Xml;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;


namespace PropertyInspector.Plugin.Composer.Controls
{
    /// <summary>
    /// Interaction logic for XMLEditor.xaml
    /// </summary>
    public partial class XMLEditor : UserControl
    {
        #region Attributes

        /// <summary>
        /// Two-way link with the editor document: view-model changes are pushed into the document,
        /// and editor changes are written back after a pause.
        /// </summary>
        public static readonly DependencyProperty TextProperty 
               = DependencyProperty.Register("Text", typeof(string), typeof(XMLEditor), new FrameworkPropertyMetadata(string.Empty, OnTextChanged));

        //operation waiting object 
        ManualResetEventSlim waitEvent = new ManualResetEventSlim(false);

        //Maintain, whether an operation is pending or not
        bool hasOperationPending = false;

        //folding strategy foldings
        private FoldingManager foldingManager;
        private AbstractFoldingStrategy foldingStrategy;

        //flag to detect, whether the change of property "Text" is a result of modification of the content in the View or in the ViewModel
        private bool IsChanged = false;

        //timer to update the foldings in the editor when the text has been changed
        private DispatcherTimer foldingUpdateTimer;
        #endregion Attributes

        public event EventHandler TextChangedEvent;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public XMLEditor()
        {
            InitializeComponent();

            textEditor.Document.TextChanged += Document_TextChanged;

            //Load syntax highlighting definitions
            IHighlightingDefinition definition;
            string currentpath = this.GetType().Assembly.Location;
            string libPath = Path.GetDirectoryName(currentpath);
            // The highlighting file is expected in a Schemas folder next to this assembly; loading
            // it in the constructor means a missing file makes construction fail.
            string path = Path.Combine(Path.GetDirectoryName(libPath + "\\"), "Schemas\\XMLModel.xshd");
            // DTD processing is prohibited while the definition file is read.
            using (XmlReader reader = new XmlTextReader(path) { DtdProcessing = DtdProcessing.Prohibit })
            {
                definition = HighlightingLoader.Load(reader, HighlightingManager.Instance);
            }

            //set AvalonEdit's SyntaxHighlighting property to use custom syntax definition
            textEditor.SyntaxHighlighting = definition;
        }

        /// <summary>
        /// Raises the TextChanged event
        /// </summary>
        public void raiseTextChangedEvent()
        {
            if (TextChangedEvent != null)
                TextChangedEvent(this, new EventArgs());
        }

        /// <summary>
        /// Gets and sets the text
        /// </summary>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// When the text has been changed
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((XMLEditor)d).OnTextChanged(e);
        }
        
        /// <summary>
        /// When the text of the editor has been changed
        /// </summary>
        protected virtual void OnTextChanged(DependencyPropertyChangedEventArgs e)
        {
            string text = e.NewValue as string;

            //the text will be updated when it is changed in the viewModel
            if (text != null && !IsChanged)
            {
                textEditor.Document.Text = text;
            }
        }

        /// <summary>
        /// Called when the text of the editor has been changed
        /// </summary>
        private void Document_TextChanged(object sender, EventArgs e)
        {
            // Called on every keystroke; the write-back is debounced in UpdateTextAsync.
            UpdateTextAsync();
        }

        
        /// <summary>
        /// Set the Text property with the new text
        /// </summary>
        private void UpdatText()
        {
            IsChanged = true;

            // Listeners are told before Text is updated, and they are told even when Text ends up
            // unchanged.
            raiseTextChangedEvent();

            //update the Text property only if text has been changed
            if (Text != textEditor.Document.Text)
                Text = textEditor.Document.Text;

            IsChanged = false;
        }

        /// <summary>
        /// Start a parallel task to wait to the text change
        /// </summary>
        private void UpdateTextAsync()
        {
            System.Action task;

            // Only one waiting task exists at a time; further edits while it waits just restart
            // its timer.
            lock (waitEvent) //lock may affect the performances
            {
                if (hasOperationPending) // operation currently waiting
                {
                    // Wakes the waiter, which resets the event and waits another 500 ms; so the
                    // update fires 500 ms after the last edit.
                    waitEvent.Set(); // stop waiting
                    return;
                }

                hasOperationPending = true; 
            }

            task = new System.Action(
                () =>
                {
                    //hold operation for certain period of time
                    while (waitEvent.Wait(500) && hasOperationPending)
                    {
                        waitEvent.Reset();
                    }

                    // If operation is pending, Execute the task, otherwise skip it 
                    if (hasOperationPending)
                    {
                        // UpdatText touches the editor and dependency properties, so it has to run
                        // on the UI thread.
                        this.Dispatcher.BeginInvoke(
                            new System.Action(() => UpdatText()));
                        //reset the flag
                        hasOperationPending = false;
                    }
                });

            //Call the task asynchronously but fire & forget
            task.BeginInvoke(null, null);
        }

        /// <summary>
        /// Clean the the wait event object
        /// </summary>
        public void Dispose()
        {
            // Clearing the flag before Set makes a waiting task exit without posting an update.
            hasOperationPending = false;
            waitEvent.Set();
            waitEvent.Dispose();
        }
    }
    
}
