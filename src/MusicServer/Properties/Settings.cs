/*
 * Holds the program's per-user settings and its read-only database connection string on top of
 * ApplicationSettingsBase, which loads and saves the values. Callers use the one shared instance
 * from Default. Every property reads or writes the base indexer under a key equal to its own name
 * and casts the stored object to its type. When no value has been saved, each DefaultSettingValue
 * text is converted to that type.
 */
namespace Server.Properties
{
    using System.Collections.Specialized;
    using System.Configuration;
    using Server.Process.Amazon;

    /// <summary>
    /// The program's settings; their values are in App.config.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialized, and Default hands out only this wrapper.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Unlike every other user setting here, the folder list declares no default value.
        /// </summary>
        [UserScopedSetting]
        public StringCollection Library_Folders
        {
            // The key has to match the property name, because a key the settings class doesn't
            // define makes the indexer throw SettingsPropertyNotFoundException.
            get { return (StringCollection)this["Library_Folders"]; }
            set { this["Library_Folders"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastAddedFolder
        {
            get { return (string)this["LastAddedFolder"]; }
            set { this["LastAddedFolder"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("8080")]
        public int ServicePort
        {
            // The cast unboxes, so the stored value must be an int; the default text "8080" is
            // converted to the number 8080 before it gets here, and StartupWindow passes it to the
            // service host as its port.
            get { return (int)this["ServicePort"]; }
            set { this["ServicePort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool HttpsEnabled
        {
            get { return (bool)this["HttpsEnabled"]; }
            set { this["HttpsEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RequireAuthentication
        {
            get { return (bool)this["RequireAuthentication"]; }
            set { this["RequireAuthentication"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string AmazonAccessKeyId
        {
            get { return (string)this["AmazonAccessKeyId"]; }
            set { this["AmazonAccessKeyId"] = value; }
        }

        /// <summary>
        /// The default text "US" is turned into the Locale member of that name.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("US")]
        public Locale AmazonLocale
        {
            get { return (Locale)this["AmazonLocale"]; }
            set { this["AmazonLocale"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("localhost")]
        public string ErrorReportingSmtpHost
        {
            get { return (string)this["ErrorReportingSmtpHost"]; }
            set { this["ErrorReportingSmtpHost"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("587")]
        public int ErrorReportingSmtpPort
        {
            get { return (int)this["ErrorReportingSmtpPort"]; }
            set { this["ErrorReportingSmtpPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ErrorReportingUserName
        {
            get { return (string)this["ErrorReportingUserName"]; }
            set { this["ErrorReportingUserName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ErrorReportingPassword
        {
            get { return (string)this["ErrorReportingPassword"]; }
            set { this["ErrorReportingPassword"] = value; }
        }

        /// <summary>
        /// Application-scoped, so it has only a getter and can't be changed per user; the
        /// SpecialSetting attribute marks it as a connection string.
        /// </summary>
        [ApplicationScopedSetting]
        [SpecialSetting(SpecialSetting.ConnectionString)]
        [DefaultSettingValue("Data Source=MusicDB.sdf")]
        public string MusicDBConnectionString
        {
            get { return (string)this["MusicDBConnectionString"]; }
        }
    }
}
