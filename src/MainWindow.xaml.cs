/*
 * Runs the main window of a batch converter that keeps a grid of source-to-target file pairs and
 * converts the pending ones in the background. Rows come from the Add dialog, the multi-select
 * dialog, dropped files, command-line arguments or other code calling AddFile, and the list always
 * ends in one placeholder row (IsDumb). Convert snapshots the pending rows into FilesNeedToConvert
 * and starts a BackgroundWorker whose DoConversion launches the simulator once, converts each row
 * through ConvertCaseFile and the converter core, and writes status back to the row and to a
 * per-source result dictionary. UI changes from the worker go through Dispatcher.Invoke, Stop is a
 * locked flag checked between files, and closing is refused while a run is active.
 */
using CommonHelper;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Ribbon;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using SulsimConverterCoreNamespace;
using SulsimConverterGUI.Helpers;
using SulsimConverterGUI.Properties;
using AspenTech.HtmlHelp.StrongNameInvoke;

namespace SulsimConverterGUI
{
    /// <summary>
    /// Main entry of the tool
    /// </summary>
    public partial class MainWindow : Window, IFileCollection, INotifyPropertyChanged, IMessageOutput, IFileAdd
    {
        #region Enums

        /// <summary>
        /// Stored in FileInfo.StatusId; rows that are added or edited start as Ongoing.
        /// </summary>
        public enum ConversionStatus
        {
            /// <summary>
            /// These int values are what StatusId holds: DoConversion writes Ongoing while a row
            /// runs, Done for a plain or warning success, and Error for any other result.
            /// </summary>
            Done = 0,
            Error = 1,
            Ongoing = 2
        }

        #endregion

        #region Global Variables

        /// <summary>
        /// Rows picked for the current run, refilled by UpdateFilesNeedToConvertList from
        /// FileCollection without the placeholder row and without rows already marked converted.
        /// Its count chooses the single-file or multi-file look and taskbar mode, and it is the
        /// divisor for the progress percentage.
        /// </summary>
        private List<FileInfo> _filesNeedToConvert = new List<FileInfo>();
        /// <summary>
        /// Rows bound to the grid; BuildDataSource and the add methods keep exactly one placeholder
        /// row at the end, which other code relies on when it removes or indexes the last rows.
        /// </summary>
        private ObservableCollection<FileInfo> _collection;
        /// <summary>
        /// Set for each supported command-line file and cleared when the user declines to overwrite
        /// its target, so after StartupArgsHandle it reflects only the last supported argument;
        /// Window_Loaded shows the start prompt when it is false.
        /// </summary>
        private bool _addCaseFromCommandArgs = false;
        private SulsimCommand _convertCommand;
        private SulsimCommand _openHelpCommand;
        private bool _isConverting;
        /// <summary>
        /// Runs DoConversion off the UI thread; its three events are wired in Initialize.
        /// </summary>
        private BackgroundWorker _backgroundWorker;
        /// <summary>
        /// Session counters that are never reset between runs: _fileIndex numbers each started file
        /// in the log, and together with the success, failure and warning counts it feeds the
        /// summary written in OnClosed.
        /// </summary>
        private int _fileIndex = 0;
        private int _successConversion = 0;
        private int _failedConversion = 0;
        private int _warningConversion = 0;

        /// <summary>
        /// Sum of the elapsed seconds of every run in the session, reported in the closing summary.
        /// </summary>
        private double _totalElapsedTime;
        private string _statusText = string.Empty;
        /// <summary>
        /// Ticks once a second into DoAnimation; System.Timers.Timer raises Elapsed on a pool
        /// thread, so DoAnimation sends its button change through the dispatcher.
        /// </summary>
        private System.Timers.Timer _timer;
        private Visibility _isRevolvingLampVisible = Visibility.Collapsed;
        private SulsimCommand _stopCommand;

        /// <summary>
        /// Set by the Stop command on the UI thread and read by DoConversion on the worker before
        /// each file, so it is only accessed through the locked IsCancel property.
        /// </summary>
        private bool _isCancel = false;
        private SulsimCommand _addCommand;
        public SulsimCommand _addMultiCommand;
        /// <summary>
        /// Once true, RemoveInitialPrompt stops searching the message pane for the start prompt.
        /// </summary>
        private bool _initialPromptRemoved = false;
        private SulsimCommand _messagesOutputClearAllCommand;
        private SulsimCommand _messagesOutputCopyCommand;

        // widgets brush
        private SolidColorBrush _grayBrush = new SolidColorBrush(Color.FromRgb(150, 150, 150));
        /// <summary>
        /// _convertingBrush colours the Convert button while running, _blackBrush when idle and
        /// enabled, and _grayBrush above when it is disabled.
        /// </summary>
        private SolidColorBrush _convertingBrush = new SolidColorBrush(Colors.Black);
        private SolidColorBrush _blackBrush = new SolidColorBrush(Colors.Black);
        private SolidColorBrush _blackBrush_RT = new SolidColorBrush(Colors.Black);
        /// <summary>
        /// The brushes ending in _RT colour message lines in OutputMessageInternal, one per
        /// PermissibleColor value.
        /// </summary>
        private SolidColorBrush _greenBrush_RT = new SolidColorBrush(Colors.Green);
        private SolidColorBrush _redBrush_RT = new SolidColorBrush(Colors.Red);
        private SolidColorBrush _yellowBrush_RT = new SolidColorBrush(Colors.DarkOrange);
        private SolidColorBrush _blueBrush_RT = new SolidColorBrush(Colors.Blue);

        // Animation
        private int _count = -1;
        /// <summary>
        /// The _count above is the animation step, and -1 makes the next tick show the plain text.
        /// This format joins that text and a run of dots with one space, so step 2 gives the text
        /// followed by " ..".
        /// </summary>
        private string _formatForAnimation = "{0} {1}";
        /// <summary>
        /// Guards IsCancel, IsReportProgress and the FilesNeedToConvert getter, which are reached
        /// from both the UI thread and the worker thread.
        /// </summary>
        private object _lockObject = new object();
        /// <summary>
        /// True only when a run has more than one file, so ProgressChanged forwards percentages to
        /// the taskbar; single-file runs keep an indeterminate taskbar.
        /// </summary>
        private bool _isReportProgress;
        /// <summary>
        /// Cleared by the first Stop click so the Stop command greys out until ResetFlag restores
        /// it at the end of the run.
        /// </summary>
        private bool _isStopButtonCanbeUsed = true;

        /// <summary>
        /// Every target path written by a conversion in this session; FilesOK refuses a target
        /// already listed here.
        /// </summary>
        private List<string> _convertedFiles = new List<string>();

        /// <summary>
        /// Conversion result per source path, read by UpdateTaskBarColor; entries are dropped when
        /// a row is removed or edited so the taskbar colour follows the current rows.
        /// </summary>
        private Dictionary<string, ConversionResult> _globalConversionResultDic = new Dictionary<string, ConversionResult>();

        /// <summary>
        /// Help viewer wrapper, initialized in Initialize only when a help root is found in the
        /// registry and closed in Window_Closing. The two strings below hold the registry values
        /// and stay empty when the root is missing.
        /// </summary>
        private HtmlHelpStrongNameInvoker htmlHelpMain;
        private string htmlHelpSelfExtractor = string.Empty;
        private string uriHtmlHelpSite = string.Empty;

        #endregion

        #region IFileCollection

        /// <summary>
        /// Bound by the grid; the setter swaps the whole collection without raising
        /// PropertyChanged.
        /// </summary>
        public ObservableCollection<FileInfo> FileCollection
        {
            get { return _collection; }
            set { _collection = value; }
        }

        /// <summary>
        /// Returns the single list instance that UpdateFilesNeedToConvertList refills; the worker
        /// reads its Count for progress while the UI thread may read it too.
        /// </summary>
        private List<FileInfo> FilesNeedToConvert
        {
            get
            {
                lock (_lockObject)
                {
                    return _filesNeedToConvert;
                }
            }
        }
        #endregion

        /// <summary>
        /// Light green brush, built anew on each read, for XAML bindings reached through
        /// DataContext = this.
        /// </summary>
        public Brush MovingBandBrush
        {
            get
            {
                return new SolidColorBrush(Color.FromArgb(255, 194, 230, 194));
            }
        }

        /// <summary>
        /// Raises PropertyChanged so elements bound to it refresh.
        /// </summary>
        public string StatusText
        {
            get
            {
                return _statusText;
            }
            set
            {
                _statusText = value;
                NotifyPropertyChanged("StatusText");
            }
        }

        /// <summary>
        /// Raises PropertyChanged so the bound lamp element shows or hides.
        /// </summary>
        public Visibility IsRevolvingLampVisible
        {
            get
            {
                return _isRevolvingLampVisible;
            }
            set
            {
                _isRevolvingLampVisible = value;
                NotifyPropertyChanged("IsRevolvingLampVisible");
            }
        }

        /// <summary>
        /// Registers this window in GlobalInstanceHelper under Window, IMessageOutput and IFileAdd
        /// before anything else runs, so those registrations exist even while Initialize handles
        /// command-line files.
        /// </summary>
        public MainWindow()
        {
            GlobalInstanceHelper.RegisterInstance(typeof(Window), this);
            GlobalInstanceHelper.RegisterInstance(typeof(IMessageOutput), this);
            GlobalInstanceHelper.RegisterInstance(typeof(IFileAdd), this);

            // Initialize runs before InitializeComponent, so it must not touch named XAML
            // controls; command-line rows added here only change FileCollection, and the button
            // look is applied later in EndInit.
            Initialize();

            InitializeComponent();
        }

        private void Initialize()
        {
            // Binding the window to itself lets the XAML reach the commands and properties here;
            // BuildDataSource then seeds the placeholder row before any rows are added.
            this.DataContext = this;
            BuildDataSource();

            // common initialize
            // set window icon
            Icon = ImageResources.ImageTeardrop;

            // 解析命令行参数
            StartupArgsHandle(App.appStartupArgs);

            // WorkerReportsProgress must be true or ReportProgress in DoConversion would throw;
            // the worker is built on the UI thread so ProgressChanged and RunWorkerCompleted come
            // back on it.
            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.DoWork += BackgroundWorker_DoWork;
            _backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            _backgroundWorker.ProgressChanged += BackgroundWorker_ProgressChanged;
            _backgroundWorker.WorkerReportsProgress = true;

            // One-second interval for the Convert button animation.
            _timer = new System.Timers.Timer();
            _timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
            _timer.Interval = 1000;

            // Each command pairs an execute delegate with a can-execute delegate;
            // UpdateCommandAndStatus re-raises CanExecuteChanged for Convert and Stop after state
            // changes. The help command has no can-execute delegate.
            _convertCommand = new SulsimCommand(ExecuteConvertCommand, CanExecuteConvertCommand);
            _addCommand = new SulsimCommand(ExecuteAddCommand, CanExecuteAddCommand);
            _addMultiCommand = new SulsimCommand(ExecuteAddMultiCommand, CanExecuteAddMultiCommand);
            _messagesOutputClearAllCommand = new SulsimCommand(ExecuteMessagesOutputClearAllCommand, CanExecuteMessagesOutputClearAllCommand);
            _messagesOutputCopyCommand = new SulsimCommand(ExecuteMessagesOutputCopyCommand, CanExecuteMessagesOutputCopyCommand);
            _stopCommand = new SulsimCommand(ExecuteStopCommand, CanExecuteStopCommand);
            _openHelpCommand = new SulsimCommand(ExecuteOpenHelpDoc);

            htmlHelpMain = new HtmlHelpStrongNameInvoker();

            if (htmlHelpMain != null)
            {
                string htmlHelpPath = GetHtmlHelpPath();

                // With no help root found, uriHtmlHelpSite stays empty and the help wrapper is
                // never initialized.
                if (!string.IsNullOrEmpty(htmlHelpPath))
                {

                    uriHtmlHelpSite = htmlHelpPath;
                    htmlHelpSelfExtractor = GetHtmlHelpExtractor();
                    htmlHelpMain.HtmlHelpInitWrap("Sulsim Converter", VersionHelper.OutVersion, VersionHelper.InternalVersion, htmlHelpPath, "Sulsim Converter", htmlHelpSelfExtractor, false);

                }

            }

        }

        /// <summary>
        /// Runs after the XAML content is loaded, so the named controls exist; it applies the idle
        /// button look as the starting state.
        /// </summary>
        public override void EndInit()
        {
            UpdateButtonColorAndAnimation();
            // 作为默认状态。
            base.EndInit();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The start prompt is written as a plain black line so RemoveInitialPrompt can later
            // find it by its text.
            if (!_addCaseFromCommandArgs)
            {
                OutputMessage(SulsimConverterResources.SulsimConverter_AddYourSulsimFilesToConversionListToDoConversion);
            }

        }

        /// <summary>
        /// Called on a timer pool thread.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DoAnimation();
        }

        /// <summary>
        /// Runs on the worker thread. A false result means no converter core, a failed launch or a
        /// stop, and the flags are reset here as well as in RunWorkerCompleted; an exception leaves
        /// this method and arrives in RunWorkerCompleted as e.Error.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!DoConversion())
            {
                ResetFlag();
            }

        }

        /// <summary>
        /// Returns to the idle state: not converting, no pending cancel, Stop usable again.
        /// </summary>
        private void ResetFlag()
        {
            IsConverting = false;
            IsCancel = false;
            IsStopButtonCanbeUsed = true;
        }

        /// <summary>
        /// 通知进度，同时更新 OS 环境中的进度条
        /// </summary>
        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Only multi-file runs report; a percentage of 66 becomes a taskbar value of 0.66.
            if (IsReportProgress)
            {
                _taskBarItemInfo.ProgressValue = e.ProgressPercentage / 100.0;
                UpdateTaskBarColor();
            }
        }

        /// <summary>
        /// Picks the taskbar state from the stored results: no plain success and no warning gives
        /// Error, fewer plain successes than results gives Paused, and all plain successes give
        /// Normal.
        /// </summary>
        private void UpdateTaskBarColor()
        {
            // 转换成功的总数
            int successCount = GlobalConversionResultDic.Where(x => x.Value == ConversionResult.Success).Count();

            // 转换有警告的总数
            int warningCount = GlobalConversionResultDic.Where(x => x.Value == ConversionResult.SucceedWithWarning).Count();

            // For example, two successes and one warning out of three give 2 < 3, so Paused; an
            // empty dictionary gives zero of both and so Error, and a single warning result gives
            // 0 < 1, so Paused.
            if (successCount == 0 && warningCount == 0)
            {
                _taskBarItemInfo.ProgressState = TaskbarItemProgressState.Error;
            }
            else if (successCount < GlobalConversionResultDic.Count)
            {
                _taskBarItemInfo.ProgressState = TaskbarItemProgressState.Paused;
            }
            else
            {
                _taskBarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns or throws, restoring the Convert button,
        /// cursor and taskbar whether the run finished, stopped or failed.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failure inside DoConversion ends the run: it is logged and shown, and the
            // simulator the run launched is closed.
            if (e.Error != null)
            {
                DataLogger.WriteContentToLogFile(string.Format("Error occurred while converting. \r\nMessage: {0}\r\nStack trace: {1}", e.Error.Message, e.Error.StackTrace), true, PermissibleColor.Red);
                ConverterCoreHelper.GetConverterCore().QuitHYSYSApplication();
            }

            _convertButton.FontWeight = FontWeights.Normal;
            _convertButton.FontStyle = FontStyles.Normal;
            // Normal is set first, and UpdateTaskBarColor at the end overrides it with the colour
            // from the stored results.
            _taskBarItemInfo.ProgressState = TaskbarItemProgressState.Normal;

            // Restarts the animation from plain text the next time it runs.
            _count = -1;
            _convertButton.Content = SulsimConverterResources.SulsimConverter_Convert;
            // Fraction of the run's rows marked converted: a run stopped after 2 of 5 files shows
            // 0.4 on the taskbar.
            double percent = (double)FilesNeedToConvert.Where(x => x.IsFileConverted).Count() / FilesNeedToConvert.Count;
            _taskBarItemInfo.ProgressValue = percent;

            // Clears the wait cursor set by ExecuteConvertCommand.
            Mouse.OverrideCursor = null;

            ResetFlag();
            UpdateCommandAndStatus();
            UpdateTaskBarColor();
        }

        /// <summary>
        /// Switches the action area between running and idle looks. While running, the Convert
        /// button is hidden; otherwise it is shown with a black or gray foreground depending on
        /// whether the command is enabled.
        /// </summary>
        private void UpdateButtonColorAndAnimation()
        {
            if (IsConverting)
            {
                _convertButton.Foreground = _convertingBrush;
                
                // A single-file run shows the progress bar and status text with no Stop button; a
                // multi-file run shows Stop instead.
                if (FilesNeedToConvert.Count == 1)
                {
                    _progressBar.Visibility = Visibility.Visible;
                    _stopButton.Visibility = Visibility.Collapsed;
                    _statusTextBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    _progressBar.Visibility = Visibility.Collapsed;
                    _stopButton.Visibility = Visibility.Visible;
                    _statusTextBlock.Visibility = Visibility.Collapsed;
                }
                _convertButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Both idle branches set the same visibilities and differ only in the button
                // foreground.
                if (_convertButton.IsEnabled)
                {
                    _convertButton.Foreground = _blackBrush;
                    IsRevolvingLampVisible = Visibility.Collapsed;
                    _progressBar.Visibility = Visibility.Collapsed;
                    _convertButton.Visibility = Visibility.Visible;
                    _statusTextBlock.Visibility = Visibility.Collapsed;
                    _stopButton.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // 如果Convert Button按键是灰色的，指示灯演示状态是灰色
                    _convertButton.Foreground = _grayBrush;

                    IsRevolvingLampVisible = Visibility.Collapsed;

                    _progressBar.Visibility = Visibility.Collapsed;
                    _convertButton.Visibility = Visibility.Visible;
                    _statusTextBlock.Visibility = Visibility.Collapsed;
                    _stopButton.Visibility = Visibility.Collapsed;
                }
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (IsConverting)
            {
                // The close request is dropped, not queued; the user has to close again after the
                // run ends.
                e.Cancel = true;
                return;
            }

            //日志输出在MainWindow类的closed事件中了，不管是正常退出还是强制退出，都能输出
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Writes the session totals, since every counter here spans all runs since the window
            // opened, then closes the log file.
            DataLogger.WriteContentToLogFile(string.Format("Summary: Total {0} files converted, {1} succeed, {2} failed, {3} warning with total elapased time: {4} s", _fileIndex, _successConversion, _failedConversion, _warningConversion, _totalElapsedTime), true, PermissibleColor.Black, true, true);
            DataLogger.WriteContentToLogFile("Application close", false, PermissibleColor.Black, true, true);
            DataLogger.CloseLogFile();
            base.OnClosed(e);
        }

        /// <summary>
        /// Handle command line arguments arrived at startup, full path is expected
        /// </summary>
        /// <param name="e"></param>
        public void StartupArgsHandle(StartupEventArgs e)
        {
            // The early return checks the static App.appStartupArgs, while the loop below reads
            // the args passed in.
            if (App.appStartupArgs == null)
            {
                return;
            }

            // Makes sure the supported-types message appears once, however many unsupported
            // arguments there are.
            bool showSupportedTip = false;

            foreach (string s in e.Args)
            {
                if (FileTypeCheckHelper.IsFileTypeSupported(s))
                {
                    // Each supported file gets a target in its own folder with its name and the
                    // .hsc extension, and is queued as a new embedded case unless the target
                    // already exists.
                    string targetFile = RenameFileExt(s);
                    ConversionType conType = ConversionType.EmbeddedNew;
                    _addCaseFromCommandArgs = true;

                    // 如果目标文件存在，弹出一个对话框警示用户，是否需要进行变换
                    if (File.Exists(targetFile))
                    {
                        // An existing target switches to the override type and asks first; the
                        // default button is No, and No skips this file only.
                        conType = ConversionType.EmbeddedOverride;

                        if (MessageBox.Show(this, SulsimConverterResources.SulsimConverter_Warning_HYSYSCaseExists, SulsimConverterResources.SulsimConverter_Warning, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            _addCaseFromCommandArgs = false;
                        }
                    }

                    if (_addCaseFromCommandArgs)
                    {
                        // AddNewDataRow may still change the type to the SRU template if the
                        // target ends in .sru.
                        AddNewDataRow(s, targetFile, conType);
                    }
                }
                else
                {
                    if (!showSupportedTip)
                    {
                        FileTypeCheckHelper.ShowSupportedMsg();
                        showSupportedTip = true; // just need to show one time
                    }
                }
            }
        }

        /// <summary>
        /// Cuts everything from the last dot and appends .hsc, so "D:\cases\plant.abc" becomes
        /// "D:\cases\plant.hsc".
        /// </summary>
        private string RenameFileExt(string sourceFile)
        {
            int pos = sourceFile.LastIndexOf(".");
            return sourceFile.Remove(pos, sourceFile.Length - pos) + ".hsc";
        }

        public SulsimCommand ConvertCommand
        {
            get { return _convertCommand; }
        }

        public SulsimCommand OpenHelpCommand
        {
            get { return _openHelpCommand; }
        }

        public bool IsConverting
        {
            get
            {
                return _isConverting;
            }
            set
            {
                _isConverting = value;
                NotifyPropertyChanged("IsConverting");
            }
        }

        /// <summary>
        /// Starts a run. If a simulator process is already running and the user answers No (the
        /// default), nothing changes.
        /// </summary>
        private void ExecuteConvertCommand(object arg)
        {
            if (AppHelper.IsHYSYSProcessExist() && MessageBox.Show(this, SulsimConverterResources.SulsimConverter_Warning_HYSYSProcessDetected, SulsimConverterResources.SulsimConverter_Warning, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return;
            }

            // IsConverting is set before UpdateFilesNeedToConvertList because that method picks
            // the taskbar mode and progress reporting only while a run is active.
            IsConverting = true;
            _convertButton.FontStyle = FontStyles.Italic;
            _convertButton.FontWeight = FontWeights.Bold;
            _taskBarItemInfo.ProgressValue = 0;
            UpdateFilesNeedToConvertList();
            UpdateCommandAndStatus();

            // The wait cursor stays until RunWorkerCompleted clears it.
            Mouse.OverrideCursor = Cursors.Wait;

            // Control returns to the UI at once; DoConversion runs on the worker.
            _backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Rebuilds the run list in grid order from rows that are real and not yet marked
        /// converted. Window_Drop also calls it while idle, when only the list is refreshed.
        /// </summary>
        private void UpdateFilesNeedToConvertList()
        {
            if (FilesNeedToConvert.Count > 0)
            {
                FilesNeedToConvert.Clear();
            }

            foreach (FileInfo item in FileCollection)
            {
                if (!item.IsFileConverted && !item.IsDumb)
                {
                    FilesNeedToConvert.Add(item);
                }
            }

            // 如果是正在转换，根据转换个数来确定 ProgressState
            if (IsConverting)
            {
                // One pending file cannot be measured in steps, so the taskbar spins and
                // ProgressChanged ignores reports; more than one file gives a normal bar fed by
                // percentages.
                if (FilesNeedToConvert.Count == 1)
                {
                    _taskBarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
                    IsReportProgress = false;
                }
                else
                {
                    _taskBarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                    IsReportProgress = true;
                }
            }
        }

        /// <summary>
        /// Refreshes Convert and Stop availability, then the button look that depends on it.
        /// </summary>
        private void UpdateCommandAndStatus()
        {
            _convertCommand.UpdateCanExecuteChanged();
            _stopCommand.UpdateCanExecuteChanged();
            UpdateButtonColorAndAnimation();
        }

        /// <summary>
        /// Converts every pending row in grid order on the worker thread and returns false when it
        /// ends early. The simulator is launched once for the first file and quit at the end, on a
        /// stop, or by RunWorkerCompleted on an exception. Each row gets status text, a StatusId, a
        /// ColorId and IsFileConverted, and progress goes out through ReportProgress.
        /// </summary>
        private bool DoConversion()
        {
            ISulsimConverterCore converterCore = ConverterCoreHelper.GetConverterCore();
            if (converterCore == null)
            {
                // With no converter core nothing is converted and DoWork resets the flags.
                return false;
            }

            // Start time for this run's elapsed time, logged and added to the session total.
            DateTime now = DateTime.Now;

            // Unit counts for the current file, filled by GetConversionResult through ref and
            // reused for each file.
            int totalUnits = 0;
            int convertedUnits = 0;
            int failedUnits = 0;
            int noConvertedUnits = 0;

            double finishedFiles = 0;
            int percentDone = 0;

            // Walks the whole grid list, including the placeholder, rather than
            // FilesNeedToConvert; skipped rows do not add to progress.
            for (int i = 0; i < FileCollection.Count; i++)
            {
                // User click stop button
                if (IsCancel)
                {
                    // Refreshes Convert and Stop on the UI thread before leaving, since this runs
                    // on the worker.
                    this.Dispatcher.Invoke(new Action(() => { UpdateCommandAndStatus(); }));

                    DataLogger.WriteContentToLogFile(SulsimConverterResources.SulsimConverter_ConversionStopped, true);

                    if (converterCore.IsHYSYSLaunched)
                    {
                        // Only a simulator this session launched is quit here; the row list keeps
                        // its earlier results.
                        converterCore.QuitHYSYSApplication();
                    }
                    return false;
                }

                FileInfo item = FileCollection[i];
                // The placeholder row at the end has no paths and is never converted.
                if (item.IsDumb)
                {
                    continue;
                }

                // Sources the core already reports as converted are skipped, so a rerun does not
                // repeat them.
                if (converterCore.IsFileConvertered(item.SourcePath))
                {
                    continue;
                }

                // Marks the row busy in the grid before any slow work so it shows as in progress.
                item.IsConverting = true;
                item.Status = SulsimConverterResources.SulsimConverter_InProgress;
                item.StatusId = (int)ConversionStatus.Ongoing;

                // The pre-increment gives the first started file of the session number 1; the
                // count carries on across runs.
                DataLogger.WriteContentToLogFile(
                    string.Format(SulsimConverterResources.SulsimConverter_StartConversion, ++_fileIndex), true);

                DataLogger.WriteContentToLogFile(
                    string.Format(SulsimConverterResources.SulsimConverter_SourceTarget, item.SourceName, item.TargetName));

                // The simulator is started for the first file that needs it.
                if (!converterCore.IsHYSYSLaunched)
                {
                    // Measures how long the launch takes; the log gets the seconds.
                    DateTime launchTime = DateTime.Now;
                    DataLogger.WriteContentToLogFile(SulsimConverterResources.SulsimConverter_LaunchHYSYS);

                    // Launch HYSYS
                    if (!converterCore.LaunchHYSYSApplication())
                    {
                        // A failed launch ends the whole run with the row still showing the
                        // in-progress status and no result recorded.
                        item.IsConverting = false;
                        DataLogger.WriteContentToLogFile(SulsimConverterResources.SulsimConverter_LaunchHYSYSFailed, true);
                        return false;
                    }

                    var timeSpanCost = DateTime.Now - launchTime;
                    DataLogger.WriteContentToLogFile(string.Format(SulsimConverterResources.SulsimConverter_LaunchHYSYStake, timeSpanCost.TotalSeconds.ToString()));
                }

                // Convert the file.
                string statusMsg = string.Empty;
                // Returns Success, SucceedWithWarning or CriticalError and sets statusMsg, which
                // becomes the row status for warnings and errors.
                ConversionResult retVal = ConvertCaseFile(
                    converterCore, item.SourcePath, item.TargetPath,
                    item.CaseConvertType,
                    ref statusMsg);

                string conversionResult = "";
                // Success gives ColorId 1, a warning ColorId 3 and any other result ColorId 2; the
                // context menu opens a target file only for ColorId 1.
                if (retVal == ConversionResult.Success)
                {
                    item.IsDumb = false;
                    item.StatusId = (int)ConversionStatus.Done;
                    item.ColorId = 1;

                    // Embedded types name the source in the status and the SRU template names the
                    // target; any other type keeps the in-progress text set above.
                    switch (item.CaseConvertType)
                    {
                        case ConversionType.EmbeddedOverride:
                        case ConversionType.EmbeddedNew:
                            item.Status = string.Format(SulsimConverterResources.SulsimConverter_Status_Embedded, item.SourceName);
                            break;
                        case ConversionType.SRUTempalte:
                            item.Status = string.Format(SulsimConverterResources.SulsimConverter_Status_SRUTemplate, item.TargetName);
                            break;
                    }

                    _successConversion++;

                    conversionResult = SulsimConverterResources.SulsimConverter_Successfully;
                }
                else if (retVal == ConversionResult.SucceedWithWarning)
                {
                    item.IsDumb = false;
                    item.StatusId = (int)ConversionStatus.Done;
                    item.ColorId = 3;
                    item.Status = statusMsg;

                    _warningConversion++;

                    conversionResult = SulsimConverterResources.SulsimConverter_CompletedWithWarning;
                }
                else
                {
                    item.IsDumb = false;
                    item.StatusId = (int)ConversionStatus.Error;
                    item.ColorId = 2; // Failed
                    item.Status = statusMsg;

                    _failedConversion++;

                    conversionResult = SulsimConverterResources.SulsimConverter_Failed;
                }

                // Appends the core's own status text for this source to the log without a line
                // break.
                DataLogger.WriteContentToLogFileWithoutNewLine(converterCore.GetConversionStatusInfo(item.SourcePath));

                // The unit counts come from the core, keyed by source path, and go into the finish
                // line below.
                converterCore.GetConversionResult(item.SourcePath, ref totalUnits, ref convertedUnits, ref failedUnits, ref noConvertedUnits);

                DataLogger.WriteContentToLogFile(
                    string.Format(SulsimConverterResources.SulsimConverter_ConversionFinished, 
                    _fileIndex, conversionResult, totalUnits, convertedUnits, failedUnits, noConvertedUnits));

                // Only the first result for a source path is kept; removing or editing the row
                // clears it so a later result can replace it.
                if (!GlobalConversionResultDic.ContainsKey(item.SourcePath))
                {
                    GlobalConversionResultDic.Add(item.SourcePath, retVal);
                }

                // Pauses three seconds after every file except the one in the second-to-last
                // position, which is the last real row because the placeholder stays at the end.
                if (item.SourcePath != FileCollection[FileCollection.Count - 2].SourcePath)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(3));
                }
                item.IsConverting = false;
                // Set whatever the outcome, so failed rows are left out of the next Convert until
                // they are edited, which clears this flag.
                item.IsFileConverted = true;

                // Invoke waits for the UI thread, so the button state is current before progress
                // is reported.
                this.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            UpdateCommandAndStatus();
                        }
                    )
                );

                // 通知进度改变
                finishedFiles = finishedFiles + 1;
                // Integer percent of the run list: after 2 of 3 files, 2.0 / 3 * 100 is 66.67,
                // stored as 66.
                percentDone = (int)(finishedFiles / FilesNeedToConvert.Count * 100);
                _backgroundWorker.ReportProgress(percentDone);
            }

            var span = DateTime.Now - now;
            // Added to the session total reported in OnClosed.
            _totalElapsedTime += span.TotalSeconds;

            DataLogger.WriteContentToLogFile(
                string.Format(SulsimConverterResources.SulsimConverter_CurrentConversionElapsedTime,
                span.TotalSeconds.ToString("0.00")), true);
            DataLogger.FlushDataLogger();

            // A completed run always closes the simulator; the next run launches it again.
            converterCore.QuitHYSYSApplication();
            return true;
        }

        /// <summary>
        /// Always returns true; the message is shown through OutputMessageInternal.
        /// </summary>
        public bool OutputMessage(string message, PermissibleColor permissibleColor = PermissibleColor.Black)
        {
            OutputMessageInternal(message, permissibleColor);
            return true;
        }

        private void OutputMessageInternal(string message, PermissibleColor permissibleColor = PermissibleColor.Black)
        {
            // Invoke makes this callable from the worker thread and waits until the line is on
            // screen. Each message becomes one line ending in CRLF.
            this.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        switch (permissibleColor)
                        {
                            // Black lines are plain Runs, the only form RemoveInitialPrompt can
                            // find; the other colours wrap the Run in a coloured Span.
                            case PermissibleColor.Black:
                                _outputMessages.Inlines.Add(
                                    new Run(string.Format("{0}\r\n", message)));
                                break;
                            case PermissibleColor.Green:
                                _outputMessages.Inlines.Add(
                                    new Span(
                                    new Run(string.Format("{0}\r\n", message))
                                    { Foreground = _greenBrush_RT }
                                    ));
                                break;
                            case PermissibleColor.Red:
                                _outputMessages.Inlines.Add(
                                    new Span(
                                    new Run(string.Format("{0}\r\n", message))
                                    { Foreground = _redBrush_RT }
                                    ));
                                break;
                            case PermissibleColor.Yellow:
                                _outputMessages.Inlines.Add(
                                    new Span(
                                    new Run(string.Format("{0}\r\n", message))
                                    { Foreground = _yellowBrush_RT }
                                    ));
                                break;
                            case PermissibleColor.Blue:
                                _outputMessages.Inlines.Add(
                                    new Span(
                                    new Run(string.Format("{0}\r\n", message))
                                    { Foreground = _blueBrush_RT }
                                    ));
                                break;
                        }

                        // Keeps the newest line in view; a colour without a case adds nothing but
                        // still scrolls.
                        _richTextBox.ScrollToEnd();
                    }));
        }

        /// <summary>
        /// 转换时按钮显示的动画
        /// </summary>
        private void DoAnimation()
        {
            // Cycles _count through 0 to 4: step 0 is the plain text and steps 1 to 4 add one to
            // four dots, after which _count is set back to -1 so the next tick is step 0.
            _count++;
            string convertText;
            switch (_count)
            {
                case 0:
                    convertText = SulsimConverterResources.SulsimConverter_Converting2;
                    break;
                case 1:
                    convertText = string.Format(_formatForAnimation, SulsimConverterResources.SulsimConverter_Converting2, ".");
                    break;
                case 2:
                    convertText = string.Format(_formatForAnimation, SulsimConverterResources.SulsimConverter_Converting2, "..");
                    break;
                case 3:
                    convertText = string.Format(_formatForAnimation, SulsimConverterResources.SulsimConverter_Converting2, "...");
                    break;
                case 4:
                    convertText = string.Format(_formatForAnimation, SulsimConverterResources.SulsimConverter_Converting2, "....");
                    _count = -1;
                    break;
                default:
                    convertText = SulsimConverterResources.SulsimConverter_Converting2;
                    break;
            }

            // Runs on the timer thread, so the button text is set through the window's dispatcher.
            this.GetMainWindow().Dispatcher.Invoke(new Action(() =>
            {
                _convertButton.Content = convertText;
            }));
        }

        /// <summary>
        /// Enabled only when idle and at least one real row is not yet converted; if every real row
        /// is marked converted, or only the placeholder is left, Convert stays grey.
        /// </summary>
        private bool CanExecuteConvertCommand(object arg)
        {
            bool canExecute = false;

            if (!IsConverting)
            {
                int cnt = 0;
                bool allConverted = true;

                // 具有可以转换的文件
                foreach (FileInfo item in FileCollection)
                {
                    if (!item.IsDumb)
                    {
                        cnt++;

                        if (!item.IsFileConverted)
                        {
                            allConverted = false;
                        }
                    }
                }
                // For example, two real rows with one converted give cnt 2 and allConverted false,
                // so Convert is enabled.
                canExecute = cnt > 0 && !allConverted;
            }
            return canExecute;
        }

        public SulsimCommand StopCommand
        {
            get { return _stopCommand; }
        }

        /// <summary>
        /// Stopping takes effect when DoConversion reaches its next row, not during the file being
        /// converted; Stop is disabled right away so it cannot be pressed twice.
        /// </summary>
        private void ExecuteStopCommand(object arg)
        {
            IsCancel = true;
            IsStopButtonCanbeUsed = false;
            UpdateCommandAndStatus();
        }

        /// <summary>
        /// Requires more than one unconverted real row and no earlier Stop in this run.
        /// </summary>
        private bool CanExecuteStopCommand(object arg)
        {
            return IsStopButtonCanbeUsed && IsMoreThanOneFileNeedConvert();
        }

        /// <summary>
        /// 如果需要转换的文件大于1个，Stop按键才可用。如果只有一个文件需要转换时，关闭Hysys窗口也会导致异常，所以不支持stop。
        /// </summary>
        private bool IsMoreThanOneFileNeedConvert()
        {
            // Counts real rows not yet converted; the placeholder and finished rows do not count.
            int count = 0;
            foreach (FileInfo file in FileCollection)
            {
                if (!file.IsDumb && !file.IsFileConverted)
                {
                    count++;
                }
            }
            return count > 1;
        }

        #region STA Thread Member Variables
        /// <summary>
        /// Locked because the UI thread sets it and the worker reads it before each file; ResetFlag
        /// also clears it from the worker.
        /// </summary>
        public bool IsCancel
        {
            get
            {
                lock (_lockObject)
                {
                    return _isCancel;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _isCancel = value;
                    NotifyPropertyChanged("IsCancel");
                }
            }
        }
        #endregion

        /// <summary>
        /// Raises PropertyChanged for bindings; the Stop command reads it through
        /// CanExecuteStopCommand.
        /// </summary>
        public bool IsStopButtonCanbeUsed
        {
            get
            {
                return _isStopButtonCanbeUsed;
            }
            set
            {
                _isStopButtonCanbeUsed = value;
                NotifyPropertyChanged("IsStopButtonCanbeUsed");
            }
        }

        #region Private function

        /// <summary>
        /// Creates a new Image 16x16.
        /// </summary>
        /// <param name="sourceImage">The sourceImage.</param>
        /// <returns></returns>
        private Image NewImage16x16(System.Windows.Media.ImageSource sourceImage)
        {
            return new Image() { Source = sourceImage, Height = 16, Width = 16 };
        }

        /// <summary>
        /// Builds the data source.
        /// </summary>
        private void BuildDataSource()
        {
            // Creates the collection on first use or empties it, then adds the placeholder, so the
            // list always ends in exactly one placeholder row.
            if (_collection == null)
            {
                _collection = new ObservableCollection<FileInfo>();
            }
            else
            {
                this.FileCollection.Clear();
            }

            InsertEmptyRow();
        }

        private void InsertEmptyRow()
        {
            // The placeholder has IsDumb set, which the conversion, command and removal code all
            // use to skip it.
            FileInfo emptyItem = new FileInfo() { IsDumb = true };
            FileCollection.Add(emptyItem);
        }

        /// <summary>
        /// Adds a new Data row.
        /// </summary>
        private void AddNewDataRow(string sourceFile, string targetFile, ConversionType conType)
        {
            // 删掉空行
            FileCollection.RemoveAt(FileCollection.Count - 1);

            // Path.GetExtension keeps the case given, so only a lowercase ".sru" target switches
            // to the SRU template here. The RemoveAt above assumes the last row is the
            // placeholder.
            if (Path.GetExtension(targetFile) == ".sru")
            {
                conType = ConversionType.SRUTempalte;
            }

            // New rows start with the Ongoing status id and are not marked converted, so Convert
            // picks them up.
            FileInfo newItem = new FileInfo()
            {
                IsDumb = false,
                StatusId = (int)ConversionStatus.Ongoing,
                SourceName = Path.GetFileNameWithoutExtension(sourceFile),
                TargetName = Path.GetFileName(targetFile),
                SourcePath = sourceFile,
                TargetPath = targetFile,
                CaseConvertType = conType
            };

            // The row goes where the placeholder was, and a new placeholder is appended after it,
            // keeping the placeholder last.
            FileCollection.Add(newItem);

            // 增加一个空行
            InsertEmptyRow();
        }

        /// <summary>
        /// Adds pairs matched by index: sourceFiles[0] goes with targetFiles[0], and so on. If the
        /// counts differ nothing is added, and the placeholder is removed only after checking that
        /// it is one.
        /// </summary>
        private void AddNewDataRowMulti(IList<string> sourceFiles, IList<string> targetFiles, ConversionType conType)
        {
            // 如果源文件和目标文件数量不一致的话，则忽略
            if (sourceFiles.Count != targetFiles.Count)
            {
                return;
            }

            // 删掉空行
            if (FileCollection[FileCollection.Count - 1].IsDumb)
            {
                FileCollection.RemoveAt(FileCollection.Count - 1);
            }

            // Every row gets the same conversion type passed in.
            for (int i = 0; i < sourceFiles.Count; ++i)
            {
                FileInfo newItem = new FileInfo()
                {
                    IsDumb = false,
                    StatusId = (int)ConversionStatus.Ongoing,
                    SourceName = Path.GetFileNameWithoutExtension(sourceFiles[i]),
                    TargetName = Path.GetFileName(targetFiles[i]),
                    SourcePath = sourceFiles[i],
                    TargetPath = targetFiles[i],
                    CaseConvertType = conType
                };

                FileCollection.Add(newItem);
            }

            // 增加一个空行
            InsertEmptyRow();
        }

        /// <summary>
        /// Removes the selected item.
        /// </summary>
        private void RemoveSelectedItem()
        {
            // 得到当前 Active 的 Item
            FileInfo activeItem = myGrid.ActiveDataItem as FileInfo;

            // The placeholder row stays, and no row is removed while a run walks the list.
            if (activeItem != null && !activeItem.IsDumb && !IsConverting)
            {

                // Removes the active row from the grid, then clears the results kept for its
                // source path in the core and in GlobalConversionResultDic, so a row added later
                // with the same source starts fresh.
                FileCollection.Remove(activeItem);

                ISulsimConverterCore converterCore = ConverterCoreHelper.GetConverterCore();

                if (converterCore != null)
                {
                    converterCore.RemoveConversionResult(activeItem.SourcePath);
                }

                if (GlobalConversionResultDic.ContainsKey(activeItem.SourcePath))
                {
                    GlobalConversionResultDic.Remove(activeItem.SourcePath);
                }

            }

            // Refreshes commands even when nothing was removed.
            UpdateCommandAndStatus();
        }

        /// <summary>
        /// Adds the or edit item.
        /// </summary>
        /// <returns></returns>
        private bool AddOrEditItem(DialogueMode dialogueMode)
        {
            // Rows are neither added nor changed while a run walks the list.
            if (IsConverting)
            {
                return false;
            }

            // 如果初始提示行还存在，则去掉
            RemoveInitialPrompt();

            //临时变量存储正在修改的那条记录的值
            NewFileDialogue dlg = null;
            // Add opens an empty dialog; Edit opens one filled with the active row's paths and is
            // skipped when no row is active.
            if (dialogueMode == DialogueMode.Add)
            {
                dlg = new NewFileDialogue(this, dialogueMode) { Owner = this };
            }
            else
            {
                // 得到当前 Active 的 Item
                FileInfo activeItem = myGrid.ActiveDataItem as FileInfo;
                if (activeItem != null)
                {
                    dlg = new NewFileDialogue(this, dialogueMode)
                    {
                        Owner = this,
                        SourceFile = activeItem.SourcePath,
                        TargetFile = activeItem.TargetPath,
                        EditedSourceFile = activeItem.SourcePath,
                    };
                }
            }

            // Edit with no active row has nothing to edit.
            if (dlg == null)
            {
                return false;
            }

            // Modal: the method waits here until the dialog closes.
            dlg.ShowDialog();

            // Added is true only when the user confirmed, in both Add and Edit modes.
            bool isAdded = dlg.Added;
            // The extension is read before .hsc is appended, so a target with none keeps ext empty
            // and the SRU check below fails.
            string ext = Path.GetExtension(dlg.TargetFile);

            if (string.IsNullOrEmpty(ext))
            {
                // A target entered as "C:\out\plant" becomes "C:\out\plant.hsc".
                dlg.TargetFile += ".hsc";
            }

            if (dialogueMode == DialogueMode.Add)
            {
                if (isAdded)
                {
                    // Added rows go through AddNewDataRow, which also turns a ".sru" target into
                    // an SRU template.
                    AddNewDataRow(dlg.SourceFile, dlg.TargetFile, dlg.CaseConvertType);
                }
            }
            else if (dialogueMode == DialogueMode.Edit && isAdded)
            {
                // 得到当前 Active 的 Item
                FileInfo activeItem = myGrid.ActiveDataItem as FileInfo;

                if (ext == ".sru")
                {
                    activeItem.CaseConvertType = ConversionType.SRUTempalte;
                }

                if (activeItem != null)
                {
                    // The results are kept under the source path the row had before the edit.
                    string oldSourcePath = activeItem.SourcePath;
                    // The edited row goes back to the Ongoing status id with the new names and
                    // paths.
                    activeItem.StatusId = (int)ConversionStatus.Ongoing;
                    activeItem.SourceName = Path.GetFileNameWithoutExtension(dlg.SourceFile);
                    activeItem.TargetName = Path.GetFileName(dlg.TargetFile);
                    activeItem.SourcePath = dlg.SourceFile;
                    activeItem.TargetPath = dlg.TargetFile;

                    // Here the extension is trimmed and lowercased, so ".SRU" also counts.
                    if (!string.IsNullOrEmpty(ext) && ext.Trim().ToLower() == ".sru")
                    {
                        // 如果是 SRU，则强制 CaseType 为 SRU 模板
                        activeItem.CaseConvertType = ConversionType.SRUTempalte;
                    }
                    else
                    {
                        activeItem.CaseConvertType = dlg.CaseConvertType;
                    }

                    // ColorId 0 and IsFileConverted false put the row back into the next Convert
                    // and disable the open-target menu item until it succeeds again.
                    activeItem.ColorId = 0; // 加入列表进行显示的时候
                    activeItem.IsFileConverted = false;

                    ISulsimConverterCore converterCore = ConverterCoreHelper.GetConverterCore();

                    if (converterCore != null)
                    {
                        converterCore.RemoveConversionResult(oldSourcePath);
                    }

                    if (GlobalConversionResultDic.ContainsKey(oldSourcePath))
                    {
                        GlobalConversionResultDic.Remove(oldSourcePath);
                    }
                }
            }

            // Returns the dialog's Added flag even in Edit mode; callers here ignore it.
            UpdateCommandAndStatus();
            return isAdded;
        }

        #endregion

        /// <summary>
        /// Executes the add command.
        /// </summary>
        /// <param name="arg">The arg.</param>
        private void ExecuteAddCommand(object arg)
        {
            AddOrEditItem(DialogueMode.Add);
        }

        /// <summary>
        /// Determines whether this instance can execute the add command.
        /// </summary>
        /// <param name="arg">The arg.</param>
        private bool CanExecuteAddCommand(object arg)
        {
            // Always enabled; AddOrEditItem itself refuses while a run is active.
            return true;
        }

        public SulsimCommand AddCommand
        {
            get { return _addCommand; }
        }

        /// <summary>
        /// Executes the MultipleAddition command.
        /// </summary>
        /// <param name="arg"></param>
        private void ExecuteAddMultiCommand(object arg)
        {
            // Does nothing unless multiple selection is enabled in settings and no run is active.
            if (Settings.Default.EnableMultipleSelect && !IsConverting)
            {
                MultiSelectDialogue dlg = new MultiSelectDialogue(this);
                // ShowDialog returns a nullable bool; only true, meaning the dialog was confirmed,
                // goes on.
                if (dlg.ShowDialog().Value)
                {
                    if (dlg.SourceFiles.Count > 0 && dlg.TargetFiles.Count > 0)
                    {
                        // Every row from this dialog is added as a new embedded case.
                        AddNewDataRowMulti(dlg.SourceFiles, dlg.TargetFiles, ConversionType.EmbeddedNew);

                        UpdateCommandAndStatus();
                    }
                }
            }
        }
        /// <summary>
        /// Always enabled; ExecuteAddMultiCommand does the checks.
        /// </summary>
        private bool CanExecuteAddMultiCommand(object arg)
        {
            return true;
        }
        public SulsimCommand AddMultiCommand
        {
            get { return _addMultiCommand; }
        }

        /// <summary>
        /// Same path as the Add command.
        /// </summary>
        private void ButtonAddConversion_Click(object sender, RoutedEventArgs e)
        {
            AddOrEditItem(DialogueMode.Add);
        }

        /// <summary>
        /// Removes the start prompt written by Window_Loaded the first time the user adds
        /// something. If the prompt is not found, the flag stays false and the search runs again
        /// next time.
        /// </summary>
        private void RemoveInitialPrompt()
        {
            if (!_initialPromptRemoved)
            {
                // Black messages are plain Runs ending in CRLF, so the CRLF is stripped before
                // comparing with the prompt text.
                Inline inline = _outputMessages.Inlines.FirstOrDefault(
                      x => x is Run && string.Equals((x as Run).Text.Replace("\r\n", string.Empty), SulsimConverterResources.SulsimConverter_AddYourSulsimFilesToConversionListToDoConversion));
                if (inline != null)
                {
                    _outputMessages.Inlines.Remove(inline);
                    _initialPromptRemoved = true;
                }
            }
        }

        private void ButtonModify_Click(object sender, RoutedEventArgs e)
        {
            AddOrEditItem(DialogueMode.Edit);
        }

        private void ButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedItem();
        }

        private void viewReport_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// True for a null or empty path and for a path with no existing file.
        /// </summary>
        private bool IsInvalidFilePath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Exec the convert file and return the result
        /// </summary>
        /// <param name="converterCore"></param>
        /// <param name="conType">Method type of conversion.</param>
        /// <returns>CriticalError if the conversion is failed</returns>
        private ConversionResult ConvertCaseFile(ISulsimConverterCore converterCore, string sourcePath, string targetPath, ConversionType conType, ref string statusMsg)
        {
            // A missing source or a target already written this session ends here with
            // CriticalError and statusMsg set by FilesOK.
            if (!FilesOK(sourcePath, targetPath, ref statusMsg))
            {
                return ConversionResult.CriticalError;
            }

            // Input generation runs first; its result is checked only when the conversion reports
            // plain success.
            bool inputGenerated = converterCore.GenerateInput(sourcePath);

            // The core converts into the target path using the chosen conversion type.
            ConversionResult result = converterCore.ConvertCaseToHYSYS(sourcePath, targetPath, conType);

            // Only a target that was written is recorded, so a failed conversion can be retried to
            // the same target after an edit.
            if (result != ConversionResult.CriticalError)
            {
                _convertedFiles.Add(targetPath);
            }

            // A success without a generated input is returned as an error below, and says so.
            if (result == ConversionResult.CriticalError || (result == ConversionResult.Success && !inputGenerated))
            {
                statusMsg = SulsimConverterResources.SulsimConverter_Error;
            }
            else if (result == ConversionResult.SucceedWithWarning)
            {
                statusMsg = string.Format(SulsimConverterResources.SulsimConverter_FileConvertedWithWarning, targetPath);
            }
            else
            {
                statusMsg = string.Format(SulsimConverterResources.SulsimConverter_ConvertedFile, targetPath);
            }

            // Only plain success with generated input stays Success; any other result value also
            // ends as CriticalError below.
            if (result == ConversionResult.Success && inputGenerated)
            {
                return ConversionResult.Success;
            }

            if (result == ConversionResult.SucceedWithWarning)
            {
                return ConversionResult.SucceedWithWarning;
            }

            return ConversionResult.CriticalError;
        }

        /// <summary>
        /// Check the source and target file names
        /// </summary>
        /// <param name="statusMsg">Message for the caller</param>
        /// <returns>Return true if success</returns>
        private bool FilesOK(string sourcePath, string targetPath, ref string statusMsg)
        {
            // The source must name an existing file.
            if (IsInvalidFilePath(sourcePath))
            {
                statusMsg =
                    string.Format(SulsimConverterResources.SulsimConverterResources_InvalidSourceFile, sourcePath);
                return false;
            }

            // A target that does not exist yet passes at once.
            if (IsInvalidFilePath(targetPath))
            {
                return true;
            }

            // An existing target is refused only when this session wrote it; an existing file from
            // elsewhere passes, and writing over it is left to the converter core.
            if (_convertedFiles.Contains(targetPath))
            {
                // This message is a fixed English string, not a resource.
                statusMsg = "Target file already exist " + targetPath;
                return false;
            }

            return true;
        }

        private void HelpButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MessageBox.Show("Replace me with the help content! ", "Help Content", MessageBoxButton.OK, MessageBoxImage.Question);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged on the caller's thread, which may be the worker when ResetFlag
        /// runs there.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Opens the active row's target in the simulator found through HYSYSApllicationPath; the
        /// path is quoted so spaces survive as one argument.
        /// </summary>
        private void LinkOpen_Click(object sender, RoutedEventArgs e)
        {
            FileInfo item = myGrid.ActiveDataItem as FileInfo;

            if (item != null)
            {
                string targetFile = item.TargetPath;
                if (!string.IsNullOrEmpty(targetFile))
                {
                    string path = System.IO.Path.Combine(HYSYSApllicationPath.Path, "AspenHysys.exe");
                    Process.Start(path, string.Format("\"{0}\"", targetFile));
                }
            }
        }

        public SulsimCommand MessagesOutputClearAllCommand
        {
            get { return _messagesOutputClearAllCommand; }
        }

        /// <summary>
        /// Enabled only when the message pane has lines.
        /// </summary>
        private bool CanExecuteMessagesOutputClearAllCommand(object arg)
        {
            return _outputMessages.Inlines.Count > 0;
        }

        /// <summary>
        /// Removes every line, the start prompt included if still there.
        /// </summary>
        private void ExecuteMessagesOutputClearAllCommand(object obj)
        {
            if (_outputMessages.Inlines.Count > 0)
            {
                _outputMessages.Inlines.Clear();
            }
        }

        public SulsimCommand MessagesOutputCopyCommand
        {
            get { return _messagesOutputCopyCommand; }
        }

        /// <summary>
        /// The lock is held only while the reference is returned; callers then use the dictionary
        /// directly.
        /// </summary>
        public Dictionary<string, ConversionResult> GlobalConversionResultDic
        {
            get
            {
                lock (_globalConversionResultDic)
                {
                    return _globalConversionResultDic;
                }
            }
        }

        #region STA Thread Member Variables

        /// <summary>
        /// Locked because UpdateFilesNeedToConvertList sets it and ProgressChanged reads it.
        /// </summary>
        private bool IsReportProgress
        {
            get
            {
                lock (_lockObject)
                {
                    return _isReportProgress;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _isReportProgress = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Enabled only while some text in the message pane is selected.
        /// </summary>
        private bool CanExecuteMessagesOutputCopyCommand(object arg)
        {

            return _richTextBox.Selection.Text.Length > 0;
        }

        private void ExecuteMessagesOutputCopyCommand(object obj)
        {
            // Copies the selection as plain text.
            Clipboard.SetText(_richTextBox.Selection.Text);
            return;
        }

        /// <summary>
        /// These two commands depend on the pane's content and selection, which they do not
        /// observe, so their state is refreshed each time the context menu loads.
        /// </summary>
        private void ClearAllContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            _messagesOutputClearAllCommand.UpdateCanExecuteChanged();
            _messagesOutputCopyCommand.UpdateCanExecuteChanged();
        }

        // Comined with XAML handler
        private void Window_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops show the copy cursor; other data shows no drop effect.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
                e.Handled = true;
                return;
            }
            e.Effects = DragDropEffects.None;
        }

        // Comined with XAML handler
        private void Window_DragLeave(object sender, DragEventArgs e)
        {

        }

        // Comined with XAML handler
        private void Window_Drop(object sender, DragEventArgs e)
        {
            // Files dropped during a run are ignored: the run walks the list and its count.
            if (e.Data.GetDataPresent(DataFormats.FileDrop) && !IsConverting)
            {
                // Note that you can have more than one file.
                string[] droppedFiles = e.Data.GetData(DataFormats.FileDrop) as string[];

                // Each dropped path is handled on its own, so one bad file does not stop the
                // others.
                if (droppedFiles != null)
                {
                    RemoveInitialPrompt();

                    foreach (string file in droppedFiles)
                    {
                        // A file counts as added when a row has exactly the same source path
                        // string.
                        bool fileIsAlreadyAdded = (FileCollection.FirstOrDefault(x => x.SourcePath == file) != null);
                        // Needs a valid source path, a supported type and no existing row; the
                        // target sits next to the source with the .hsc extension.
                        if (!NewFileDialogue.IsInvalidSourceFilePath(file) && FileTypeCheckHelper.IsFileTypeSupported(file) && !fileIsAlreadyAdded)
                        {
                            // 默认转换方式是Embedded
                            string targetFile = RenameFileExt(file);
                            // Dropped files are always new embedded cases, and the existing-target
                            // prompt from the command-line path is not shown here.
                            AddNewDataRow(file, targetFile, ConversionType.EmbeddedNew);
                            OutputMessage(string.Format(SulsimConverterResources.SulsimConverter_SourceFileSelected, file));
                            OutputMessage(string.Format(SulsimConverterResources.SulsimConverter_TargetFileSelected, targetFile));
                            OutputMessage(string.Format(SulsimConverterResources.SulsimConverter_ConversionTypeIs, SulsimConverterResources.SulsimConverter_NewCase) + ", " + SulsimConverterResources.SulsimConverter_ConversionAddSuccessfully, PermissibleColor.Green);
                            // Scroll Grid to last row to leave XAML code unchanged
                            myGrid.ScrollInfo.ScrollOwner.ScrollToEnd();
                        }
                        else if (fileIsAlreadyAdded)
                        {
                            // A duplicate is reported in red even when it would also fail the
                            // other checks.
                            OutputMessage(string.Format(SulsimConverterResources.SulsimConverter_Error_FileAlreadyAdded, file), PermissibleColor.Red);
                        }
                        else
                        {
                            // An invalid or unsupported file gets the error and the
                            // supported-types tip.
                            OutputMessage(string.Format(SulsimConverterResources.SulsimConverter_Error_InvalidSourceFilePath, file), PermissibleColor.Red);
                            OutputMessage(SulsimConverterResources.SupportedTip, PermissibleColor.Red);
                        }
                    }
                }
                // Since no run is active here, UpdateFilesNeedToConvertList below only rebuilds
                // the list and leaves the taskbar alone.
                UpdateCommandAndStatus(); // Enable the Convert button
                UpdateFilesNeedToConvertList();// update the filelist that to be converted
                
            }
        }
        /// <summary>
        /// Adds one row from outside the window, with the same checks as a drop, and returns true
        /// only when the row was added.
        /// </summary>
        public bool AddFile(string sourceFilePath, string targetFilePath, ConversionType conversionType)
        {
            // Nothing is queued while a run walks the list.
            if (IsConverting)
            {
                return false;
            }

            // The duplicate and validity checks run on the caller's thread, while the row changes
            // and messages go through Dispatcher.Invoke, which waits for the UI thread.
            bool fileIsAlreadyAdded = (FileCollection.FirstOrDefault(x => x.SourcePath == sourceFilePath) != null);
            if (!NewFileDialogue.IsInvalidSourceFilePath(sourceFilePath) && FileTypeCheckHelper.IsFileTypeSupported(sourceFilePath) && !fileIsAlreadyAdded)
            {
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Uses the target and conversion type as given; AddNewDataRow may still
                        // switch to the SRU template for a ".sru" target.
                        AddNewDataRow(sourceFilePath, targetFilePath, conversionType);
                        RemoveInitialPrompt();
                        OutputMessage(string.Format(SulsimConverterResources.SulsimConverter_SourceFileSelected, sourceFilePath));
                        OutputMessage(string.Format(SulsimConverterResources.SulsimConverter_TargetFileSelected, targetFilePath));
                        OutputMessage(string.Format(SulsimConverterResources.SulsimConverter_ConversionTypeIs, SulsimConverterResources.SulsimConverter_NewCase) + ", " + SulsimConverterResources.SulsimConverter_ConversionAddSuccessfully, PermissibleColor.Green);
                        // Scroll Grid to last row to leave XAML code unchanged
                        myGrid.ScrollInfo.ScrollOwner.ScrollToEnd();
                        UpdateCommandAndStatus();
                    })
                 );
                return true;
            }
            else if (fileIsAlreadyAdded)
            {
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        OutputMessage(string.Format(SulsimConverterResources.SulsimConverter_Error_FileAlreadyAdded, sourceFilePath), PermissibleColor.Red);
                        UpdateCommandAndStatus();
                    })
                );
                return false;
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        OutputMessage(string.Format(SulsimConverterResources.SulsimConverter_Error_InvalidSourceFilePath, sourceFilePath), PermissibleColor.Red);
                        OutputMessage(SulsimConverterResources.SupportedTip, PermissibleColor.Red);
                        UpdateCommandAndStatus();
                    })
                );
                return false;
            }
        }

        /// <summary>
        /// Returns this window; DoAnimation reaches its dispatcher through it.
        /// </summary>
        public Window GetMainWindow()
        {
            return this;
        }

        /// <summary>
        /// Reads the help root from a value under a read-only HKLM key. Returns null when the key
        /// or value is missing, and also when reading throws, since that exception is swallowed.
        /// </summary>
        private static string GetHtmlHelpPath()
        {
            string keyPath = @"SOFTWARE\AspenTech\Sulsim Converter\38.0";

            RegistryKey rootpathKey = Registry.LocalMachine.OpenSubKey(keyPath, false);

            if (rootpathKey == null)
            {
                return null;
            }

            string htmlHelpPath = null;

            try
            {
                object svalue = rootpathKey.GetValue("HtmlHelpRoot");

                if (svalue != null)
                {
                    htmlHelpPath = svalue.ToString();
                }
            }
            catch (Exception)
            {
                // DO NOTHING, USE DEFAULT PATH
            }

            // The key is closed on every path that opened it.
            rootpathKey.Close();

            return htmlHelpPath;
        }

        /// <summary>
        /// Same lookup as GetHtmlHelpPath for the help extractor value, with the same null results.
        /// </summary>
        private static string GetHtmlHelpExtractor()
        {
            string keyPath = @"SOFTWARE\AspenTech\Sulsim Converter\38.0";

            RegistryKey rootpathKey = Registry.LocalMachine.OpenSubKey(keyPath, false);

            if (rootpathKey == null)
            {
                return null;
            }

            string htmlHelpPath = null;

            try
            {
                object svalue = rootpathKey.GetValue("HtmlHelpExtractor");

                if (svalue != null)
                {
                    htmlHelpPath = svalue.ToString();
                }
            }
            catch (Exception)
            {
                // DO NOTHING, USE DEFAULT PATH
            }

            rootpathKey.Close();

            return htmlHelpPath;
        }

        /// <summary>
        /// Closes the help viewer before the window goes and clears the reference.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (htmlHelpMain != null)
            {
                htmlHelpMain.HtmlHelpCloseWrap();
                htmlHelpMain = null;
            }
        }

        private void ExecuteOpenHelpDoc(object args)
        {
            // Appends a fixed context fragment to the help root read at startup.
            string url = uriHtmlHelpSite + "#cshid=" + "0";
            htmlHelpMain.HtmlHelpDisplayTopicWrap(url);
        }

        /// <summary>
        /// Opens the target HYSYS file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void open_HYSYSFile(object sender, RoutedEventArgs e)
        {
            // The menu's DataContext is the grid record, and its DataItem is the row.
            FileInfo item = ((sender as MenuItem).DataContext as DataRecord).DataItem as FileInfo;
            if (item != null)
            {
                // Starts the simulator by executable name, so it relies on the system search path;
                // the target is quoted to keep spaces.
                Process.Start("AspenHYSYS.exe", string.Format("\"{0}\"", item.TargetPath));
            }
        }

        /// <summary>
        /// open_FileContainingFolder
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void open_FileContainingFolder(object sender, RoutedEventArgs e)
        {
            FileInfo item = ((sender as MenuItem).DataContext as DataRecord).DataItem as FileInfo;
            if (item != null)
            {
                // Explorer's /select switch opens the target's folder with the file highlighted.
                Process.Start("Explorer.exe", "/select," + item.TargetPath);
            }
        }

        //Control menu enable condition according to the DP

        private void CellValuePresenter_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Relies on the menu order: item 0 opens the target file and item 1 opens its folder.
            FrameworkElement frame = sender as CellValuePresenter;
            FileInfo item = (frame.DataContext as DataRecord).DataItem as FileInfo;
            ContextMenu menu = frame.ContextMenu;
            MenuItem menu_OpenTargetFile = menu.Items[0] as MenuItem;
            MenuItem menu_OpenContainingFolder = menu.Items[1] as MenuItem;

            if (item == null)
            {
                menu_OpenTargetFile.IsEnabled = false;
                menu_OpenContainingFolder.IsEnabled = false;
                return;
            }

            // Rows with an empty or missing target, such as the placeholder, disable both items.
            bool targetFileExist = !IsInvalidFilePath(item.TargetPath);
            // Opening the target needs a plain success (ColorId 1); a warning, failure or reset
            // row can still open the folder if the file exists.
            menu_OpenTargetFile.IsEnabled = targetFileExist && (item.ColorId == 1);
            menu_OpenContainingFolder.IsEnabled = targetFileExist;
        }

        //Currently all contextmenu will open at same point as the leftbutton do 
        //To let the target cell be focused after open contextmenu
        private void CellValuePresenter_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Makes a right-click act on the clicked cell, so ActiveDataItem is the row the menu
            // then uses.
            CellValuePresenter currentCell = sender as CellValuePresenter;
            // Multi-selection and a cell being edited are left unchanged.
            if (currentCell.DataPresenter.SelectedItems.Count() > 1 || currentCell.IsInEditMode)
            {
                // do not set focus for multi-selection
                return;
            }
            //otherwise remove selection and force the context menus to open at selected element
            currentCell.DataPresenter.SelectedItems.Cells.Clear();
            // The selected cells are cleared first, so only this cell ends up focused, active and
            // selected.
            currentCell.Focus();
            currentCell.IsActive = true;
            currentCell.IsSelected = true;
        }
    }
}
