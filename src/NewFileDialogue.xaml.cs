/*
 * Dialog for adding or editing one conversion: the user picks a single Sulsim source file and a
 * HYSYS target file, and the add command validates both before closing. The mode passed to the
 * constructor chooses the button text and title, and decides whether a source already in the
 * shared file collection blocks the add. CanExecuteAddCommand both answers the command query and
 * records in four flags which check failed; UpdateTooltip and the SourceFile setter read those
 * flags. The last source and target directories are kept in an ini file beside the executable,
 * read in the constructor and rewritten after every successful pick. Picking a target also sets
 * CaseConvertType, based on whether the file exists and on its extension.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using Infragistics.Windows.Editors;

namespace SulsimConverterGUI
{
    /// <summary>
    /// NewFileDialogue.xaml 的交互逻辑
    /// </summary>
    public partial class NewFileDialogue : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Its CanExecute is the validation gate. UpdateCommand asks it to re-query after any input
        /// change.
        /// </summary>
        private readonly SulsimCommand _addCommand;
        private SulsimCommand _openSourceCommand;
        private SulsimCommand _openTargetCommand;
        /// <summary>
        /// Stored in the application startup folder. The first line is a header, the second holds
        /// the source directory and the third holds the target directory.
        /// </summary>
        private const string _configFileName = "SulsimConverterConfig.ini";
        /// <summary>
        /// Existing conversions, searched by SourcePath to detect a source that is already listed.
        /// </summary>
        private IFileCollection _fileCollection;
        private string _conversionButtonText;
        private string _newFileDialogueTitle;

        public string _conversionButtonToolTip;
        /// <summary>
        /// Set only by the target picker; it keeps its default until a target is chosen there.
        /// </summary>
        public CommonHelper.ConversionType CaseConvertType { get; private set; }
        /// <summary>
        /// True only after ExecuteAddCommand accepts the inputs. Closing with Escape or the
        /// window's close button leaves it false.
        /// </summary>
        public bool Added { get; private set; }
        public ICommand AddCommand => _addCommand;
        
        public ICommand OpenSourceCommand => _openSourceCommand;
        
        public ICommand OpenTargetCommand => _openTargetCommand;

        private string _sourceFile;
        private string _targetFile;
        /// <summary>
        /// Last used directories, loaded from and saved to the config file and used as the pickers'
        /// starting folders.
        /// </summary>
        public string _sourceDirectory;
        public string _targetDirectory;
        /// <summary>
        /// Results of the last CanExecuteAddCommand run. A flag is written only when the checks
        /// before it passed, so later flags can hold old values. UpdateTooltip reads them in the
        /// same order and stops at the first true one.
        /// </summary>
        private bool _isInvalidSourceFilePath;
        private bool _isInvalidTargetFilePath;
        private bool _isFileAlreadyAdded;
        private bool _isFileAlreadyConverted;

        public string ConversionButtonText
        {
            get => _conversionButtonText;
            set
            {
                _conversionButtonText = value;
                NotifyPropertyChanged(nameof(ConversionButtonText));
            }
        }

        public string NewFileDialogueTitle
        {
            get => _newFileDialogueTitle;
            set
            {
                _newFileDialogueTitle = value;
                NotifyPropertyChanged(nameof(NewFileDialogueTitle));
            }
        }

        public string ConversionButtonToolTip
        {
            get => _conversionButtonToolTip;
            set
            {
                _conversionButtonToolTip = value;
                NotifyPropertyChanged(nameof(ConversionButtonToolTip));
            }
        }

        /// <summary>
        /// Add or Edit. Besides choosing the title and button text, Edit mode relaxes the duplicate
        /// checks in CanExecuteAddCommand.
        /// </summary>
        public DialogueMode DialogueMode { get; set; }

        /// <summary>
        /// In Edit mode, the source path of the entry being edited.
        /// </summary>
        public string EditedSourceFile { get; set; }

        public NewFileDialogue(IFileCollection fileCollection, DialogueMode dialogueMode)
        {
            // DataContext is set and the commands are built before InitializeComponent, so the
            // XAML bindings resolve against this window and find the commands.
            Icon = ImageResources.ImageTeardrop;
            DataContext = this;
            DialogueMode = dialogueMode;

            if(dialogueMode == DialogueMode.Add)
            {
                ConversionButtonText = Properties.Resources.SulsimConverter_AddThisConversion;
                NewFileDialogueTitle = Properties.Resources.SulsimConverter_NewConversion;
            }
            else
            {
                ConversionButtonText = Properties.Resources.SulsimConverter_DoneEditConversion;
                NewFileDialogueTitle = Properties.Resources.SulsimConverter_EditConversion;
            }

            _fileCollection = fileCollection;
            _addCommand = new SulsimCommand(ExecuteAddCommand, CanExecuteAddCommand);
            _openSourceCommand = new SulsimCommand(ExecuteOpenSourceCommand, CanExecuteOpenSourceCommand);
            _openTargetCommand = new SulsimCommand(ExecuteOpenTargetCommand, CanExecuteOpenTargetCommand);

            InitializeComponent();
            // Runs before the user can pick anything, so the pickers start in the remembered
            // folders. If the config file is missing, both directories stay null.
            ScanConfigFile(ref _sourceDirectory, ref _targetDirectory);
            btnSource.Focus();
        }

        /// <summary>
        /// Routes the command to the same handler as the Source button click.
        /// </summary>
        private void ExecuteOpenSourceCommand(object obj)
        {
            btnSource_Click(this, new RoutedEventArgs());
        }

        private bool CanExecuteOpenSourceCommand(object arg)
        {
            return true;
        }

        private void ExecuteOpenTargetCommand(object obj)
        {
            btnTarget_Click(this, new RoutedEventArgs());
        }

        private bool CanExecuteOpenTargetCommand(object arg)
        {
            return true;
        }

        /// <summary>
        /// WPF calls EndInit when XAML initialization finishes, so the add command's state and
        /// tooltip are evaluated once before the user changes anything.
        /// </summary>
        public override void EndInit()
        {
            UpdateCommand();
            base.EndInit();
        }

        public string SourceFile
        {
            get => _sourceFile;
            // After the path is stored, the command is re-queried. If the invalid-source flag
            // written by CanExecuteAddCommand is set, the supported-types message is shown.
            set
            {
                _sourceFile = value;
                UpdateCommand();

                if(_isInvalidSourceFilePath)
                {
                    ShowErrorMsgDialog();
                }

                NotifyPropertyChanged(nameof(SourceFile));
            }
        }

        public string TargetFile
        {
            get => _targetFile;

            set
            {
                _targetFile = value;
                NotifyPropertyChanged(nameof(TargetFile));
                UpdateCommand();
            }
        }

        /// <summary>
        /// Overwrites the whole file each time. Any failure is caught and ignored, so a directory
        /// that cannot be saved never stops a pick.
        /// </summary>
        private void SaveConfigFile(string sourceDirectory, string targetDirectory)
        {
            string configFilePath = string.Format("{0}{1}{2}", System.Windows.Forms.Application.StartupPath, Path.DirectorySeparatorChar, _configFileName);

            try
            {
                using(StreamWriter file = new StreamWriter(configFilePath))
                {
                    file.WriteLine("This file stores the last used directories for Sulsim Converter GUI");
                    file.WriteLine(sourceDirectory);
                    file.WriteLine(targetDirectory);
                }
            }
            catch{ }
        }

        /// <summary>
        /// Skips the header line, then reads the two directories. If the file has fewer lines,
        /// ReadLine returns null for the missing ones. Read errors are ignored and leave the fields
        /// as they were.
        /// </summary>
        private void ScanConfigFile(ref string sourceDirectory, ref string targetDirectory)
        {
            string configFilePath = string.Format("{0}{1}{2}", System.Windows.Forms.Application.StartupPath, Path.DirectorySeparatorChar, _configFileName);
            if(!File.Exists(configFilePath))
            {
                return;
            }

            try
            {
                using(StreamReader file = new StreamReader(configFilePath))
                {
                    file.ReadLine();
                    sourceDirectory = file.ReadLine();
                    targetDirectory = file.ReadLine();
                }
            }
            catch
            {
            }
        }

        private void btnSource_Click(object sender, RoutedEventArgs e)
        {
            // A single-file picker limited to the supported Sulsim extensions.
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Title = "Select a Sulsim case",
                Filter = string.Format("Sulsim Files (*.s71,*.s70,*.s60,*.s50)|{0}", CommonHelper.SupportedSulsimFileTypesDefine.SupportedSulsimFileTypes),
                FilterIndex = 1,
                Multiselect = false
            };
            // A null or missing remembered folder falls back to the dialog's own RestoreDirectory
            // behaviour.
            if (Directory.Exists(_sourceDirectory))
            {
                openFileDialog.InitialDirectory = _sourceDirectory;
            }
            else
            {
                openFileDialog.RestoreDirectory = true;
            }

            if(openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SourceFile = openFileDialog.FileName;

                // In Edit mode a new source clears the target, which must then be picked again.
                if(DialogueMode == DialogueMode.Edit)
                {
                    TargetFile = "";
                }

                // The config file always holds both directories, so the current target folder is
                // saved alongside the new source folder.
                _sourceDirectory = Path.GetDirectoryName(SourceFile);

                SaveConfigFile(_sourceDirectory, _targetDirectory);

                btnTarget.Focus();
                UpdateCommand();
            }
        }

        private void btnTarget_Click(object sender, RoutedEventArgs e)
        {
            // Save dialog for the target. Its extension, and whether the file already exists,
            // decide the conversion type.
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog
            {
                Filter = "HYSYS simulation case (*.hsc)|*.hsc|HYSYS compound file (*.hscz)|*.hscz|SRU template (*.sru)|*.sru",
                FilterIndex = 1
            };

            if(Directory.Exists(_targetDirectory))
            {
                saveFileDialog.InitialDirectory = _targetDirectory;
            }
            else
            {
                saveFileDialog.RestoreDirectory = true;
            }

            if(!string.IsNullOrEmpty(SourceFile))
            {
                // Suggests the source's base name; for example, C:\in\plant.s71 offers "plant".
                saveFileDialog.FileName = Path.GetFileNameWithoutExtension(SourceFile);
            }

            if(saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                TargetFile = saveFileDialog.FileName;

                // SaveFileDialog asks before overwriting by default, so the user has already
                // confirmed any existing file that reaches here. An empty existing file is
                // deleted, so it counts as a new target below.
                if(File.Exists(TargetFile) && saveFileDialog.OverwritePrompt)
                {
                    if(IsEmptyFile(TargetFile))
                    {
                        try
                        {
                            File.Delete(TargetFile);
                        }
                        catch(Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
                        {
                            // When the delete fails, the error is logged and shown over the main
                            // window. The method then returns before the conversion type, the
                            // remembered directory and the command state are updated.
                            CommonHelper.DataLogger.WriteContentToLogFile(string.Format("Error while delete file {0}\r\nMessage: {1}\r\nStack: {2}", TargetFile, exception.Message, exception.StackTrace), false, default(CommonHelper.PermissibleColor), true, true);
                            var mainWindow = CommonHelper.GlobalInstanceHelper.Resolve<Window>();
                            mainWindow?.Dispatcher.Invoke(() =>
                            {
                                MessageBox.Show(mainWindow, string.Format(CommonHelper.SulsimConverterResources.SulsimConverter_Error_ErrorWhileProcessingFile, TargetFile),
                                    CommonHelper.SulsimConverterResources.SulsimConverter_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                            });

                            return;
                        }
                    }
                }

                // For example, a new or emptied out.hsc gives File2File, and an existing non-empty
                // out.hsc gives File2SRU. Any name ending in .sru gives File2SRUTemplate, because
                // that check comes last.
                if(!File.Exists(TargetFile))
                {
                    CaseConvertType = CommonHelper.ConversionType.File2File;
                }
                else
                {
                    CaseConvertType = CommonHelper.ConversionType.File2SRU;
                }

                // The extension is trimmed and lower-cased before comparison, so ".SRU" also
                // matches.
                if(Path.GetExtension(saveFileDialog.FileName).Trim().ToLower() == ".sru")
                {
                    CaseConvertType = CommonHelper.ConversionType.File2SRUTemplate;
                }

                _targetDirectory = Path.GetDirectoryName(TargetFile);

                SaveConfigFile(_sourceDirectory, _targetDirectory);

                UpdateCommand();
                btnAdd.Focus();
            }
            else
            {
                // A cancelled dialog still re-queries the command and leaves the current target
                // unchanged.
                UpdateCommand();
            }
        }

        private void UpdateCommand()
        {
            _addCommand.UpdateCanExecuteChanged();
        }

        /// <summary>
        /// FileInfo.Length throws for a file that does not exist; the only caller checks
        /// File.Exists first.
        /// </summary>
        private bool IsEmptyFile(string filePath)
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(filePath);
            return fileInfo.Length == 0;
        }

        private void ExecuteAddCommand(object arg)
        {
            // In Edit mode the edited entry itself is one match while its source is kept, so more
            // than that means another entry already uses this source. Duplicates in Add mode are
            // already blocked by CanExecuteAddCommand.
            if(DialogueMode == DialogueMode.Edit && _fileCollection.FileCollection.Where(x =>
                {
                    return x.SourcePath == SourceFile;
                }).Count() > (SourceFile == EditedSourceFile ? 1 : 0))
            {
                string message = string.Format(CommonHelper.SulsimConverterResources.SulsimConverter_Error_FileWithSameNameHasAlreadyBeenAdded, System.IO.Path.GetFileName(SourceFile));

                MessageBox.Show(Owner, message, CommonHelper.SulsimConverterResources.SulsimConverter_Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return;
            }

            // Re-checks the source type. If it passes, the method sets Added, writes the chosen
            // paths and conversion type to the message output when one is resolved, and closes.
            if(FileTypeCheckHelper.IsFileTypeSupported(SourceFile))
            {
                Added = true;

                // Operation output: 
                CommonHelper.IMessageOutput messageOutput = CommonHelper.GlobalInstanceHelper.Resolve<CommonHelper.IMessageOutput>();
                if(messageOutput != null)
                {
                    messageOutput.OutputMessage(string.Format(CommonHelper.SulsimConverterResources.SulsimConverter_SourceFileSelected, SourceFile));
                    messageOutput.OutputMessage(string.Format(CommonHelper.SulsimConverterResources.SulsimConverter_TargetFileSelected, TargetFile));
                    string operationText = this.DialogueMode == DialogueMode.Add ? CommonHelper.SulsimConverterResources.SulsimConverter_ConversionAddSuccessfully : CommonHelper.SulsimConverterResources.SulsimConverter_ConversionEditSuccessfully;
                    messageOutput.OutputMessage(string.Format(CommonHelper.SulsimConverterResources.SulsimConverter_ConversionTypeIs, CaseConvertType.ToString()) + ", " + operationText, CommonHelper.PermissibleColor.Success);
                }

                // DialogResult is not set here; the outcome is reported through Added.
                Close();
            }
            else
            {
                FileTypeCheckHelper.ShowSupportedMsg();
            }
        }

        /// <summary>
        /// A path is invalid when it is empty, missing on disk, or of an unsupported file type.
        /// </summary>
        public static bool IsInvalidSourceFilePath(string filePath)
        {
            if(string.IsNullOrEmpty(filePath) || !File.Exists(filePath) || !FileTypeCheckHelper.IsFileTypeSupported(filePath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the path's folder must exist, since the file itself may be new. For D:\out\new.hsc
        /// the check passes whenever D:\out exists.
        /// </summary>
        private bool IsInvalidTargetFilePath(string filePath)
        {
            if(string.IsNullOrEmpty(filePath))
            {
                return true;
            }
            if(!Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The checks run in order and stop at the first failure: the source is valid, the target
        /// folder exists, the source is not already listed, and the source is not already
        /// converted. Each flag is assigned the whole condition to its right, including the mode
        /// test, so the last two checks can fail only in Add mode. Edit-mode duplicates are caught
        /// in ExecuteAddCommand instead. The tooltip is refreshed on every query, whatever the
        /// result.
        /// </summary>
        private bool CanExecuteAddCommand(object arg)
        {
            bool canExecute = false;
            if(!(_isInvalidSourceFilePath = IsInvalidSourceFilePath(SourceFile)))
            {
                if(!(_isInvalidTargetFilePath = IsInvalidTargetFilePath(TargetFile)))
                {
                    if(!(_isFileAlreadyAdded = _fileCollection.FileCollection.FirstOrDefault(x =>
                    {
                        return x.SourcePath == SourceFile;
                    }) != null && this.DialogueMode == DialogueMode.Add))
                    {
                        if(!(_isFileAlreadyConverted = ConverterCoreHelper.GetConverterCore().IsFileConvertered(SourceFile) && this.DialogueMode == DialogueMode.Add))
                        {
                            canExecute = true;
                        }
                    }
                }
            }

            UpdateTooltip();
            return canExecute;
        }

        /// <summary>
        /// An empty source stays silent; the message appears only when a non-empty path failed
        /// validation.
        /// </summary>
        private void ShowErrorMsgDialog()
        {
            if(SourceFile.Length != 0)
            {
                FileTypeCheckHelper.ShowSupportedMsg();
            }
        }

        /// <summary>
        /// Explains the first failing check. When all checks pass, it invites the click in the
        /// current mode's wording.
        /// </summary>
        private void UpdateTooltip()
        {
            if(_isInvalidSourceFilePath)
                ConversionButtonToolTip = CommonHelper.SulsimConverterResources.SulsimConverter_InvalidSourceFilePath;
            else if(_isInvalidTargetFilePath)
                ConversionButtonToolTip = CommonHelper.SulsimConverterResources.SulsimConverter_InvalidTargetFilePath;
            else if(_isFileAlreadyAdded)
                ConversionButtonToolTip = CommonHelper.SulsimConverterResources.SulsimConverter_FileAlreadyAdded;
            else if(_isFileAlreadyConverted)
                ConversionButtonToolTip = CommonHelper.SulsimConverterResources.SulsimConverter_FileAlreadyConverted;
            else if(DialogueMode == DialogueMode.Add)
            {
                ConversionButtonToolTip = CommonHelper.SulsimConverterResources.SulsimConverter_ClickToAddThisConversion;
            }
            else
            {
                ConversionButtonToolTip = CommonHelper.SulsimConverterResources.SulsimConverter_ClickToFinishEditingThisConversion;
            }
        }

        /// <summary>
        /// Shows the full text as a tooltip only when it nearly fills the editor. With an
        /// ActualWidth of 200, text measuring 195 gets a tooltip because 195 is not under 192,
        /// while text measuring 150 does not.
        /// </summary>
        private void txt_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // This is an exact type match, so controls derived from XamTextEditor are also
            // ignored.
            if(sender.GetType() != typeof(XamTextEditor))
            {
                e.Handled = true;
                return;
            }

            XamTextEditor txtEditor = sender as XamTextEditor;
            if(string.IsNullOrEmpty(txtEditor.Text))
            {
                e.Handled = true;
                return;
            }

            FormattedText formattedText = new FormattedText(txtEditor.Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(txtEditor.FontFamily.ToString()), txtEditor.FontSize, txtEditor.Foreground);

            if(formattedText.Width < txtEditor.ActualWidth - 8)
            {
                txtEditor.ToolTip = null;
            }
            else
            {
                txtEditor.ToolTip = txtEditor.Text;
            }
        }

        private void txt_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Return ends the editor's edit mode; other keys pass through untouched.
            if(e.Key == Key.Return)
            {
                if(sender.GetType() != typeof(XamTextEditor))
                {
                    e.Handled = true;
                    return;
                }

                XamTextEditor txtEditor = sender as XamTextEditor;

                txtEditor.EndEditMode(true, true);
            }
            return;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propname)
        {
#pragma warning disable 618
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propname));
#pragma warning restore 618
        }

        /// <summary>
        /// Escape closes the dialog without setting Added.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                Close();
            }
        }
    }
}
