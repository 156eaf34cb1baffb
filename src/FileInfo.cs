/*
 * Holds one row of the conversion list: source and target names and paths, status text and codes,
 * notes, and conversion state. It implements INotifyPropertyChanged so bound views refresh when a
 * value changes. IsDumb, Status, StatusId, ColorId and Notes raise PropertyChanged only when the
 * new value differs. The four name and path properties and IsConverting raise it on every set.
 * IsFileConverted and CaseConvertType raise nothing, so a binding to them does not update when
 * they change.
 */
using System;
using System.ComponentModel;
using CommonHelper;

namespace SulsimConverterGUI
{
    public class FileInfo : INotifyPropertyChanged
    {
        #region Private
        private bool _isDumb;
        private string _sourceName;
        private string _sourcePath;
        private string _targetName;
        private string _targetPath;
        private string _status;
        /// <summary>
        /// Notes starts as an empty string, while the other strings start as null.
        /// </summary>
        private string _notes = string.Empty;
        private byte _statusId;
        private byte _colorId;
        private bool _isConverting;
        #endregion

        #region Public

        public bool IsDumb
        {
            get { return _isDumb; }
            set
            {
                // The equality check skips the event when the same value is set again, which
                // avoids needless view refreshes.
                if (_isDumb != value)
                {
                    _isDumb = value;
                    NotifyPropertyChanged("IsDumb");
                }
            }
        }

        public string SourceName
        {
            set
            {
                // No equality check here, so setting the same path again still raises
                // PropertyChanged.
                _sourceName = value;
                NotifyPropertyChanged("SourceName");
            }
            get
            {
                return _sourceName;
            }
        }

        public string SourcePath
        {
            set
            {
                _sourcePath = value;
                NotifyPropertyChanged("SourcePath");
            }
            get
            {
                return _sourcePath;
            }
        }

        public string TargetName
        {
            set
            {
                _targetName = value;
                NotifyPropertyChanged("TargetName");
            }
            get
            {
                return _targetName;
            }
        }

        public string TargetPath
        {
            set
            {
                _targetPath = value;
                NotifyPropertyChanged("TargetPath");
            }
            get
            {
                return _targetPath;
            }
        }

        public string Status
        {
            set
            {
                if (_status != value)
                {
                    _status = value;
                    this.NotifyPropertyChanged("Status");
                }
            }
            get
            {
                return _status;
            }
        }

        public byte StatusId
        {
            set
            {
                if (_statusId != value)
                {
                    _statusId = value;
                    NotifyPropertyChanged("StatusId");
                }
            }
            get
            {
                return _statusId;
            }
        }

        public byte ColorId
        {
            set
            {
                if (_colorId != value)
                {
                    _colorId = value;
                    NotifyPropertyChanged("ColorId");
                }
            }
            get
            {
                return _colorId;
            }
        }
        public string Notes
        {
            set
            {
                if (_notes != value)
                {
                    _notes = value;
                    NotifyPropertyChanged("Notes");
                }
            }
            get
            {
                return _notes;
            }
        }

        public bool IsConverting
        {
            get
            {
                return _isConverting;
            }

            set
            {
                // Raised on every set, even when the value is unchanged.
                _isConverting = value;
                NotifyPropertyChanged("IsConverting");
            }
        }

        /// <summary>
        /// Auto-property without notification; a view bound to it will not see changes.
        /// </summary>
        public bool IsFileConverted { get; set; }

        public ConversionType CaseConvertType
        {
            get; set;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Functions

        private void NotifyPropertyChanged(String propname)
        {
            // The null-conditional call skips raising the event when no handler is attached, such
            // as before a view binds to this row.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propname));
        }
        #endregion
    }
}
