/*
 * Exposes a settable observable collection of FileInfo items, which raises change notifications
 * for bound views.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace SulsimConverterGUI
{
    public interface IFileCollection
    {
        ObservableCollection<FileInfo> FileCollection {  get; set; }
    }
}
