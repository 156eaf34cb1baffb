/*
 * Makes the application run as one instance per user name and internal version, and passes each
 * later launch's file to that instance. The first launch owns a named mutex, serves a named pipe
 * on a background thread, and queues each supported file it receives for conversion. A later
 * launch sends its first argument, or a fixed marker when it has none, then reads back the first
 * instance's process ID. It uses that ID to restore, raise and flash the other window, then shuts
 * down. Only the first instance creates a log file and handles the file-association switches.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using SulsimConverterGUI.Helpers;
using CommonHelper;
using System.Windows.Threading;

namespace SulsimConverterGUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Private Fields
        /// <summary>
        /// The name holds both the internal version and the user name, so different users or
        /// versions each get their own first instance.
        /// </summary>
        private string _mutexName = string.Format("SulsimConverterV{0}_{1}", VersionHelper.InternalVersion, Environment.UserName);
        /// <summary>
        /// Built from the same parts as the mutex name, so a later launch finds the pipe that the
        /// first launch of the same user and version serves.
        /// </summary>
        private readonly string _pipeName = string.Format("SulsimConverterV{0}_{1}_Pipe", VersionHelper.InternalVersion, Environment.UserName);

        private IPCMessages _ipcMessage = new IPCMessages();
        /// <summary>
        /// Passed to ShowWindowAsync so a minimized window is restored to its normal size.
        /// </summary>
        private const Int32 SW_RESTORE = 9;
        private Mutex _mutex;
        private NamedPipeServerStream _pipeServer;
        private NamedPipeClientStream _pipeClient;
        /// <summary>
        /// Set by the constructor and read by OnStartup to choose between forwarding the file and a
        /// normal start.
        /// </summary>
        private bool _previousInstanceExist;
        /// <summary>
        /// Only its Id is used, as the reply sent back to each connecting launch.
        /// </summary>
        private Process _currentProcess;
        /// <summary>
        /// Guards _isPipeListening, which OnExit writes on the UI thread while the listening thread
        /// reads it.
        /// </summary>
        private object _lockObject = new object();
        private bool _isPipeListening = true;

        /// <summary>
        /// Class to hold all ipc message.
        /// </summary>
        private class IPCMessages
        {
            /// <summary>
            /// Sent by a later launch that has no arguments; the listener matches it ignoring case
            /// and then queues nothing.
            /// </summary>
            public readonly string NoFilePathInCommandLineArgs = "NoFilePathInCommandLineArgs";
        }
        #endregion

        #region Public fields
        /// <summary>
        /// Set only when the first instance starts with arguments, so it stays null otherwise.
        /// </summary>
        public static StartupEventArgs appStartupArgs;
        #endregion

        #region Public methods
        /// <summary>
        /// Class constructor.
        /// </summary>
        public App()
        {

            // The first launch owns the mutex and creates the pipe server here, before startup
            // runs. A later launch only records that it is secondary; OnStartup then sends its
            // file over the pipe and exits.
            // Creating and owning the mutex is one step, so of two launches started together
            // only one creates it and becomes the first.
            bool createdNew;
            _mutex = new Mutex(true, _mutexName, out createdNew);
            if (createdNew)
            {
                // Held until OnExit closes it, so later launches find it already created.
                _previousInstanceExist = false;
                _pipeServer = new NamedPipeServerStream(_pipeName, PipeDirection.InOut);
                _currentProcess = Process.GetCurrentProcess();

                // A background thread does not keep the process alive once the application shuts
                // down.
                Thread listeningPipeThread = new Thread(PipeListening) { Name = "SCListeningPipeThread", IsBackground = true };
                listeningPipeThread.Start();
            }
            else
            {
                _previousInstanceExist = true;
            }

            // Hooked for both first and later launches, but either handler writes only once a log
            // file exists.
            DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        /// <summary>
        /// Serves one client per pass: waits for a connection, reads one string, queues it if it is
        /// a supported file, replies with this process ID and disconnects so the next launch can
        /// connect.
        /// </summary>
        private void PipeListening()
        {
            try
            {
                while (true)
                {
                    // Checked only before the blocking wait, so clearing the flag stops the loop
                    // on its next pass, not during a wait.
                    if (!IsPipeListening)
                        return;

                    _pipeServer.WaitForConnection();

                    var ipcPipe = new IPCHelper(_pipeServer);
                    string pipeMessage = ipcPipe.ReadString();

                    if (!string.IsNullOrEmpty(pipeMessage))
                    {
                        // The marker queues nothing, but the reply below is still sent so the
                        // other launch can raise this window.
                        if (!string.Equals(pipeMessage, _ipcMessage.NoFilePathInCommandLineArgs, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (FileTypeCheckHelper.IsFileTypeSupported(pipeMessage))
                            {
                                // Starts as the plain conversion type and becomes the overwrite
                                // type only when the target file already exists.
                                ConversionType caseConvertType = ConversionType.AspenHInHSC;
                                bool willConvert = true;

                                string targetFile = RenameFileExt(pipeMessage);
                                if (CheckIfFileExists(targetFile))
                                {
                                    caseConvertType = ConversionType.overwriteHYSYSHSC;
                                    // No is the default button; answering No leaves willConvert
                                    // false, so the file is not added.
                                    if (MessageBox.Show(SulsimConverterResources.SulsimConverter_Warning_HYSYSCaseExists, SulsimConverterResources.SulsimConverter_Warning,
                                    MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                                        willConvert = false;
                                }

                                IFileAdd fileAdd = GlobalInstanceHelper.Resolve<IFileAdd>();

                                // When the resolve returns null, the received file is dropped and
                                // only the reply is sent.
                                if (fileAdd != null && willConvert)
                                {
                                    fileAdd.AddFile(pipeMessage, targetFile, caseConvertType);
                                }
                            }
                        }
                    }

                    try
                    {
                        // The reply must go out before Disconnect, because the other launch blocks
                        // on ReadString waiting for this ID.
                        ipcPipe.WriteString(_currentProcess.Id.ToString());
                        _pipeServer.Disconnect();
                    }
                    catch (Exception ex)
                    {
                        // A failed reply or disconnect is logged and the loop carries on to the
                        // next connection.
                        DataLogger.WriteContentToLogFile(string.Format("Error occurred while server disconnect pipe. \r\nMessage: {0}\r\nStack trace: {1}", ex.Message, ex.StackTrace));
                    }
                }
            }
            finally
            {
                // Runs when the loop returns or throws, so the server stream is closed either way.
                if (_pipeServer != null)
                {
                    _pipeServer.Close();
                    _pipeServer = null;
                }
            }
        }
        private bool CheckIfFileExists(string hysysFilePath)
        {
            if (File.Exists(hysysFilePath))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Cuts at the last dot and appends the new extension, so "case.abc" becomes "case.hsc" and
        /// "a.b.c" becomes "a.b.hsc".
        /// </summary>
        private string RenameFileExt(string sourceFile)
        {
            int extIndex = sourceFile.LastIndexOf(".");
            return sourceFile.Remove(extIndex) + ".hsc";
        }
        public bool IsPipeListening
        {
            get
            {
                lock (_lockObject)
                {
                    return this._isPipeListening;
                }
            }

            set
            {
                lock (_lockObject)
                {
                    _isPipeListening = value;
                }
            }
        }

        /// <summary>
        /// Log caught exception.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Logs only after OnStartup has created the log file, then closes it; Handled is left
            // unset, so WPF still treats the exception as unhandled.
            if (DataLogger.IsLogFileCreated)
            {
                DataLogger.WriteContentToLogFile(string.Format("App_DispatcherUnhandledException: {0}\r\nStack: {1}", e.Exception.Message, e.Exception.StackTrace));
                DataLogger.CloseLogFile();
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (DataLogger.IsLogFileCreated)
            {
                // ExceptionObject need not be an Exception; in that case nothing is written but
                // the log file is still closed.
                var exp = e.ExceptionObject as Exception;
                if (exp != null)
                {
                    DataLogger.WriteContentToLogFile(string.Format("CurrentDomain_UnhandledException: {0}\r\nStack: {1}", exp.Message, exp.StackTrace));
                }
                DataLogger.CloseLogFile();
            }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        ///  Overrides OnStartUp
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            if (_previousInstanceExist)
            {
                try
                {
                    // "." means the local machine, and Connect with no timeout keeps waiting until
                    // the first instance's pipe accepts a connection.
                    _pipeClient = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation);
                    _pipeClient.Connect();

                    var ipcPipe = new IPCHelper(_pipeClient);
                    // Only the first argument is forwarded, as a full path, since the running
                    // instance has its own working folder; any others are ignored.
                    if (e.Args.Length > 0)
                    {
                        ipcPipe.WriteString(Path.GetFullPath(e.Args[0]));
                    }
                    else
                    {
                        ipcPipe.WriteString(_ipcMessage.NoFilePathInCommandLineArgs);
                    }
                    // Blocks until the first instance replies with its process ID.
                    string processIdData = ipcPipe.ReadString();

                    int otherAppProcessId;
                    // If the reply is empty or not a number, the other window is left as it is.
                    if (!string.IsNullOrEmpty(processIdData)
                        && int.TryParse(processIdData, out otherAppProcessId))
                    {
                        Process otherAppProcess = Process.GetProcessById(otherAppProcessId);
                        // Acts only when the other window is minimized or is not already in the
                        // foreground.
                        if (IsIconic(otherAppProcess.MainWindowHandle) || GetForegroundWindow() != otherAppProcess.MainWindowHandle)
                        {
                            SetForegroundWindow(otherAppProcess.MainWindowHandle);
                            ShowWindowAsync(otherAppProcess.MainWindowHandle, SW_RESTORE);
                            FlashTaskBar(otherAppProcess.MainWindowHandle, FlashType.FLASHW_TIMER);
                        }
                    }
                }
                finally
                {
                    // Closes the client whether the exchange succeeded or threw.
                    if (_pipeClient != null)
                    {
                        _pipeClient.Close();
                        _pipeClient = null;
                    }
                }
                // Returning right after Shutdown keeps base.OnStartup from running, so a later
                // launch never shows its own window.
                Shutdown();
                return;
            }

            // Log files go in a SulsimConverter folder under the local application data folder,
            // created on first use.
            string logFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SulsimConverter");
            if (!Directory.Exists(logFilePath))
            {
                Directory.CreateDirectory(logFilePath);
            }

            // The name carries a timestamp from year down to second, so each start gets its own
            // log file.
            string logFile = string.Format("{0}{1}{2}", "SCLog", System.DateTime.Now.ToString("yyyyMMddHHmmss"), ".log");
            DataLogger.CreateLogFile(Path.Combine(logFilePath, logFile));
            DataLogger.WriteContentToLogFile("Application initialize");

            StringComparerHelper comparerHelper = new StringComparerHelper();
            // "/regF" or "-regF" together with "/u" or "-u" removes the file association and exits
            // before the registration branch below.
            if (e.Args.Contains("/regF", comparerHelper) || e.Args.Contains("-regF", comparerHelper))
            {
                if (e.Args.Contains("/u", comparerHelper) || e.Args.Contains("-u", comparerHelper))
                {
                    FileAssociationHelper.RemoveFileAssociation();
                    Shutdown();
                    return;
                }
            }
            // "/regF" without a "u" switch adds the association; "/M" or "-M" also shows a
            // confirmation box; either way the application exits without opening a window.
            if (e.Args.Contains("/regF", comparerHelper) || e.Args.Contains("-regF", comparerHelper))
            {
                FileAssociationHelper.AddFileAssociation();

                if (e.Args.Contains("-M", comparerHelper) || e.Args.Contains("/M", comparerHelper))
                {
                    MessageBox.Show(SulsimConverterResources.SulsimConverter_AddFileAssociationSucceed, SulsimConverterResources.SulSimConverter_SuccessFileAssociation, MessageBoxButton.OK, MessageBoxImage.Information);
                }

                Shutdown();
                return;
            }
            base.OnStartup(e);
            if (e.Args.Length > 0)
            {
                // Stored statically so the arguments can be read after startup.
                App.appStartupArgs = e;
            }
        }
        #endregion

        #region Flash the window in Taskbar
        /// <summary>
        /// Field order and types follow the Win32 FLASHWINFO layout that FlashWindowEx reads.
        /// </summary>
        public struct FLASHWINFO
        {
            public UInt32 cbSize;
            public IntPtr hwnd;
            public UInt32 dwFlags;
            public UInt32 uCount;
            public UInt32 dwTimeout;
        }

        /// <summary>
        /// FLASHW_TIMER (6) combines 4 with the tray bit 2, and FLASHW_TIMERNOFG (14) combines 12
        /// with the same bit.
        /// </summary>
        public enum FlashType : uint
        {
            FLASHW_STOP = 0,
            FLASHW_CAPTION = 1,
            FLASHW_TRAY = 2,
            FLASHW_ALL = 3,
            FLASHW_PARAM1 = 4,
            FLASHW_PARAM2 = 12,
            FLASHW_TIMER = 6,
            FLASHW_TIMERNOFG = 14
        }

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        private bool FlashTaskBar(IntPtr hWnd, FlashType type)
        {
            FLASHWINFO fInfo = new FLASHWINFO();

            // FlashWindowEx requires cbSize to hold the marshalled size of the struct.
            fInfo.cbSize = Convert.ToUInt32(Marshal.SizeOf(fInfo));
            fInfo.hwnd = hWnd;
            fInfo.dwFlags = (uint)type;
            // Asks for three flashes; a timeout of zero makes the system use its default flash
            // rate.
            fInfo.uCount = 3;
            fInfo.dwTimeout = 0;

            return FlashWindowEx(ref fInfo);
        }
        #endregion

        #region overrides
        /// <summary>
        /// Handling when Application.Exit is called.
        /// Close all used resources.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnExit(ExitEventArgs e)
        {
            // Clearing the flag lets the listening loop return at its next check; the background
            // thread ends with the process in any case.
            IsPipeListening = false;

            if (_mutex != null)
            {
                // Closing this process's mutex handle means a later launch can create the mutex
                // again and start as the first instance.
                _mutex.Close();
                _mutex = null;
            }

            base.OnExit(e);
        }
        #endregion
    }
}
