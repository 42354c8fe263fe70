namespace DT50WindowsConnector.Properties
{
    using System.Configuration;

    /// <summary>
    /// The program's user settings: the serial port settings of the last session, stored as text
    /// and kept between runs by Save().
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so that reads and writes from several threads go
        /// through one lock.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Each value is stored as text and defaults to empty, so whoever reads it must parse it
        /// and cope with empty or unreadable text.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastBaud
        {
            // The indexer key must equal the property name, since that name is the stored
            // setting's key.
            get { return (string)this["LastBaud"]; }
            set { this["LastBaud"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastDataBits
        {
            get { return (string)this["LastDataBits"]; }
            set { this["LastDataBits"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastStopBits
        {
            get { return (string)this["LastStopBits"]; }
            set { this["LastStopBits"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastParity
        {
            get { return (string)this["LastParity"]; }
            set { this["LastParity"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastFlowCtl
        {
            get { return (string)this["LastFlowCtl"]; }
            set { this["LastFlowCtl"] = value; }
        }
    }
}
