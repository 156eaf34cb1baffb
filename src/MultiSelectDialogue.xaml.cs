/*
 * Lets the user pick a source folder and a target folder, then builds two parallel lists: every
 * supported Sulsim case in the source folder and, for each one, a .hsc path in the target folder.
 * The browse commands refill the shared collections and the internal name list, then re-query the
 * add command, which is enabled only while both lists hold entries. After the window loads, the
 * inner scroll viewers and horizontal scroll bars of the two list boxes are hooked together, so
 * scrolling in one list, or a bar appearing in it, is mirrored in the other. The add command
 * closes the window with a true dialog result and leaves the paths in SourceFiles and TargetFiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SulsimConverterGUI
{
    /// <summary>
    /// MultiSelectDialogue.xaml 的交互逻辑
    /// </summary>
    public partial class MultiSelectDialogue : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Found in Window_Loaded from the list boxes' templates. Null until then, and null if a
        /// list box has no ScrollViewer inside it.
        /// </summary>
        private ScrollViewer _scrollViewerForSource;
        private ScrollViewer _scrollViewerForTarget;
        /// <summary>
        /// The named horizontal bars from the scroll viewer templates, whose visibility is copied
        /// between the two lists.
        /// </summary>
        private ScrollBar _scrollBarHorizontalSource;
        private ScrollBar _scrollBarHorizontalTarget;

        /// <summary>
        /// Number of files found by the last source-folder scan, shown in the status text.
        /// </summary>
        private int _sourceFilesCount;
        /// <summary>
        /// Bare file names from the last source scan, in the same order as SourceFiles. They let a
        /// new target folder rebuild the target paths without scanning the source folder again.
        /// </summary>
        private List<string> _sourceFilesInternal = new List<string>();
        private string _sourceFolder;
        private string _targetFolder;

        private SulsimCommand _browseSourceFolderCommand;
        private SulsimCommand _browseTargetFolderCommand;
        private SulsimCommand _addThisConversionCommand;

        private string _statusOutput;
        /// <summary>
        /// Bound state for the lists' horizontal bars. It starts at Auto and is switched by the
        /// visibility sync and by the source scan.
        /// </summary>
        private ScrollBarVisibility _horizontalScrollBarVisibility = ScrollBarVisibility.Auto;

        public MultiSelectDialogue(Window owner)
        {
            Owner = owner;
            // Commands and collections are created before InitializeComponent, so XAML bindings to
            // them find non-null objects when first evaluated.
            Initialize();
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The scroll viewers live inside the list boxes' templates, which are only in the
            // visual tree once the window has loaded, so the lookup happens here rather than in
            // the constructor.
            _scrollViewerForSource = WpfTreeHelper.FindChild<ScrollViewer>(_sourceFilesListBox);
            if(null != _scrollViewerForSource)
            {
                _scrollViewerForSource.ScrollChanged += ScrollViewer_ScrollChanged;
                // PART_HorizontalScrollBar is the name that WPF's ScrollViewer template gives its
                // horizontal bar.
                _scrollBarHorizontalSource = WpfTreeHelper.FindChild<ScrollBar>(_scrollViewerForSource, "PART_HorizontalScrollBar");
                if(_scrollBarHorizontalSource != null)
                {
                    _scrollBarHorizontalSource.IsVisibleChanged += ScrollBarHorizontal_IsVisibleChanged;
                }
            }

            _scrollViewerForTarget = WpfTreeHelper.FindChild<ScrollViewer>(_targetFilesListBox);
            if(null != _scrollViewerForTarget)
            {
                _scrollViewerForTarget.ScrollChanged += ScrollViewer_ScrollChanged;
                _scrollBarHorizontalTarget = WpfTreeHelper.FindChild<ScrollBar>(_scrollViewerForTarget, "PART_HorizontalScrollBar");
                if(_scrollBarHorizontalTarget != null)
                {
                    _scrollBarHorizontalTarget.IsVisibleChanged += ScrollBarHorizontal_IsVisibleChanged;
                }
            }
        }

        /// <summary>
        /// When one list's horizontal bar shows or hides, the other list's bar and the bound
        /// HorizontalScrollBarVisibility follow it, so both lists keep matching layouts.
        /// </summary>
        private void ScrollBarHorizontal_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(sender == _scrollBarHorizontalSource)
            {
                SetHorizontalScrollBarVisibility(_scrollBarHorizontalSource.Visibility);
                _scrollBarHorizontalTarget.Visibility = _scrollBarHorizontalSource.Visibility;
            }
            else if(sender == _scrollBarHorizontalTarget)
            {
                SetHorizontalScrollBarVisibility(_scrollBarHorizontalTarget.Visibility);
                _scrollBarHorizontalSource.Visibility = _scrollBarHorizontalTarget.Visibility;
            }
        }

        /// <summary>
        /// Visible maps to Visible; Hidden and Collapsed both map to ScrollBarVisibility.Hidden.
        /// </summary>
        private void SetHorizontalScrollBarVisibility(Visibility visibility)
        {
            switch(visibility)
            {
                case Visibility.Visible:
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                    break;
                case Visibility.Hidden:
                case Visibility.Collapsed:
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    break;
            }
        }

        private void Initialize()
        {
            _browseSourceFolderCommand = new SulsimCommand(ExecuteBrowseSourceFolderCommand, CanExecuteBrowseSourceFolderCommand);
            _browseTargetFolderCommand = new SulsimCommand(ExecuteBrowseTargetFolderCommand, CanExecuteBrowseTargetFolderCommand);
            _addThisConversionCommand = new SulsimCommand(ExecuteAddThisConversionCommand, CanExecuteAddThisConversionCommand);

            SourceFiles = new ObservableCollection<string>();
            TargetFiles = new ObservableCollection<string>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the scrolled list's vertical and horizontal offsets onto the other list, so
        /// matching source and target rows stay side by side. The ScrollChanged that the other
        /// viewer then raises only asks for the offset it already has.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if(sender == _scrollViewerForSource)
            {
                _scrollViewerForTarget.ScrollToVerticalOffset(e.VerticalOffset);
                _scrollViewerForTarget.ScrollToHorizontalOffset(e.HorizontalOffset);
            }
            if(sender == _scrollViewerForTarget)
            {
                _scrollViewerForSource.ScrollToVerticalOffset(e.VerticalOffset);
                _scrollViewerForSource.ScrollToHorizontalOffset(e.HorizontalOffset);
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public string SourceFolder
        {
            get => _sourceFolder;
            set
            {
                _sourceFolder = value;
                NotifyPropertyChanged(nameof(SourceFolder));
            }
        }

        /// <summary>
        /// Set by the target browse command. While it is empty, the source scan leaves TargetFiles
        /// empty.
        /// </summary>
        public string TargetFolder
        {
            get => _targetFolder;
            set
            {
                _targetFolder = value;
                NotifyPropertyChanged(nameof(TargetFolder));
            }
        }

        public SulsimCommand BrowseSourceFolderCommand => _browseSourceFolderCommand;

        public SulsimCommand BrowseTargetFolderCommand => _browseTargetFolderCommand;

        public SulsimCommand AddThisConversionCommand => _addThisConversionCommand;

        public IEnumerable StatusCollection { get; set; }

        /// <summary>
        /// Browsing is always allowed; the folder dialog itself handles cancelling.
        /// </summary>
        private bool CanExecuteBrowseSourceFolderCommand(object arg)
        {
            return true;
        }

        /// <summary>
        /// Rescans from scratch: clears the name list, both path lists and the count before adding
        /// the new folder's files. A folder with no supported files therefore leaves everything
        /// empty and the add command disabled.
        /// </summary>
        private void ExecuteBrowseSourceFolderCommand(object obj)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            var result = folderBrowserDialog.ShowDialog();
            // Any other result, such as Cancel, leaves the previous folder and lists untouched.
            if(result == System.Windows.Forms.DialogResult.OK || result == System.Windows.Forms.DialogResult.Yes)
            {
                if(_sourceFilesInternal.Count > 0)
                {
                    _sourceFilesInternal.Clear();
                }

                if(SourceFiles.Count > 0)
                {
                    SourceFiles.Clear();
                }

                if(TargetFiles.Count > 0)
                {
                    TargetFiles.Clear();
                }

                _sourceFilesCount = 0;

                SourceFolder = folderBrowserDialog.SelectedPath;

                // Only files with the supported Sulsim extensions are taken. SourceFiles holds
                // full paths, while _sourceFilesInternal holds bare names.
                foreach(System.IO.FileInfo fileInfo in DirectoryInfoHelper.GetFilesByExtensions(new DirectoryInfo(SourceFolder), CommonHelper.SupportedSulsimFileTypesDefine.SupportedSulsimFileTypes_Array))
                {
                    _sourceFilesInternal.Add(fileInfo.Name);
                    SourceFiles.Add(Path.Combine(SourceFolder, fileInfo.Name));
                    _sourceFilesCount++;

                    // Target paths are built here only if a target folder was chosen earlier.
                    // Otherwise TargetFiles stays empty until the target browse command fills it.
                    if(!string.IsNullOrEmpty(TargetFolder))
                    {
                        // Example: source "plant.s71" with target folder "D:\out" gives
                        // "D:\out\plant.hsc". Of files that differ only in extension, such as
                        // "a.s71" and "a.s70", the first maps to "a.hsc" and the next keeps its
                        // extension, "a.s70.hsc", so no target is written twice.
                        string targetFile = Path.Combine(TargetFolder, string.Format("{0}.hsc", Path.GetFileNameWithoutExtension(fileInfo.Name)));
                        // The comparison ignores case, so "A.s71" and "a.s70" also collide,
                        // matching how Windows treats file names.
                        if(TargetFiles.Contains(targetFile, StringComparer.OrdinalIgnoreCase))
                        {
                            targetFile = Path.Combine(TargetFolder, string.Format("{0}.hsc", fileInfo.Name));
                        }
                        TargetFiles.Add(targetFile);
                    }
                }

                // The count is inserted into a localized format string from the resources.
                StatusOutput = string.Format(Properties.Resources.MultiSelectDialogue_TotalFilesAdded, _sourceFilesCount);

                UpdateCommandAndStatus();

                // With no files both bars are hidden; otherwise both are shown. In both cases the
                // bound property goes back to Auto.
                if(SourceFiles.Count == 0)
                {
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    _scrollBarHorizontalTarget.Visibility = _scrollBarHorizontalSource.Visibility = Visibility.Hidden;
                }
                else
                {
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    _scrollBarHorizontalTarget.Visibility = _scrollBarHorizontalSource.Visibility = Visibility.Visible;
                }
            }
        }

        private bool CanExecuteBrowseTargetFolderCommand(object arg)
        {
            return true;
        }

        /// <summary>
        /// Replaces all target paths with paths under the new folder. It applies the same .hsc
        /// naming and collision rule as the source scan to the remembered names. If no source
        /// folder has been scanned yet, the list stays empty.
        /// </summary>
        private void ExecuteBrowseTargetFolderCommand(object obj)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            var result = folderBrowserDialog.ShowDialog();
            if(result == System.Windows.Forms.DialogResult.OK || result == System.Windows.Forms.DialogResult.Yes)
            {
                if(TargetFiles.Count > 0)
                {
                    TargetFiles.Clear();
                }

                TargetFolder = folderBrowserDialog.SelectedPath;

                foreach(string sourceFileName in _sourceFilesInternal)
                {
                    string targetFile = Path.Combine(TargetFolder, string.Format("{0}.hsc", Path.GetFileNameWithoutExtension(sourceFileName)));
                    if(TargetFiles.Contains(targetFile, StringComparer.OrdinalIgnoreCase))
                    {
                        targetFile = Path.Combine(TargetFolder, string.Format("{0}.hsc", sourceFileName));
                    }
                    TargetFiles.Add(targetFile);
                }

                UpdateCommandAndStatus();
            }
        }

        /// <summary>
        /// Needs at least one entry in each list. The browse commands call UpdateCommandAndStatus
        /// so this is re-queried after they change the lists.
        /// </summary>
        private bool CanExecuteAddThisConversionCommand(object arg)
        {
            return SourceFiles.Count > 0 && TargetFiles.Count > 0;
        }

        private void ExecuteAddThisConversionCommand(object obj)
        {
            // Setting DialogResult makes ShowDialog return true. WPF throws if the window was not
            // opened with ShowDialog.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Only the add command depends on the lists, so it is the only command re-queried.
        /// </summary>
        private void UpdateCommandAndStatus()
        {
            _addThisConversionCommand.UpdateCanExecuteChanged();
        }

        public ObservableCollection<string> SourceFiles { get; set; }

        public ObservableCollection<string> TargetFiles { get; set; }

        /// <summary>
        /// Bound status line. The source scan sets it to the number of files found.
        /// </summary>
        public string StatusOutput
        {
            get => _statusOutput;
            set
            {
                _statusOutput = value;
                NotifyPropertyChanged(nameof(StatusOutput));
            }
        }

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get => _horizontalScrollBarVisibility;
            set
            {
                _horizontalScrollBarVisibility = value;
                NotifyPropertyChanged(nameof(HorizontalScrollBarVisibility));
            }
        }

        /// <summary>
        /// Raised by each property setter in this class, with that property's name.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
#pragma warning disable 618
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
#pragma warning restore 618
        }
    }
}
