using System.Configuration;

namespace SulsimConverterGUI.Properties
{
    /// <summary>
    /// Application settings; the config file beside the executable may override the defaults.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings _defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return _defaultInstance; }
        }

        /// <summary>
        /// Whether the multi-select dialogue opens.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool EnableMultipleSelect
        {
            get { return (bool)this["EnableMultipleSelect"]; }
        }
    }
}
