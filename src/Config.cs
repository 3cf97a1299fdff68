/*
 * Reads HMI settings from the application configuration file. There is no caching: every property
 * access calls ConfigurationManager.GetSection again and falls back to a default when the section
 * or the key is missing. The "belnevel.hmi/default" section is read as a dictionary, and
 * "belnevel.hmi/commandini" and "belnevel.hmi/mousefeature" are read as name/value collections. The
 * command ini file names are meta-expanded through the static krcModel and then resolved against
 * ConfigPath into full paths, which the HMI reinitialization uses to reload the command bars.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Configuration;

namespace BelneVel.HMI
{
    /// <summary>
    /// Provide the accessing functions for getting Application Configuration file settings 
	/// defined in HMI specific configuration section without deserializing the section. 
    /// </summary>
    public sealed class Config
    {
        #region Static Fields

        /// <summary>
        /// Model used to expand meta paths of configured files
        /// </summary>
        public static BelneVel.KRCModel.IKRCModel krcModel;

        #endregion

        #region Static Properties

        /// <summary>
        /// Retrieves a config path of the hmi
        /// </summary>
        public static string ConfigPath
        {
            // The default "Config" is relative; GetFullPath resolves it against the application
            // base directory. The section handler must return an IDictionary, or the cast throws.
            get
            {
                string _configPath = "Config";

                IDictionary configSection = (IDictionary)ConfigurationManager.GetSection("belnevel.hmi/default");

                if (configSection != null)
                {
                    object setting = configSection["ConfigPath"];
                    if (setting != null)
                        _configPath = setting.ToString();
                }

                return _configPath;
            }
        }


        /// <summary>
        /// Retrieves whether the office dialog should be shown or not
        /// </summary>
        public static bool OfficeEnabled
        {
            get
            {
                bool _officeEnabled = false;

                IDictionary configSection = (IDictionary)ConfigurationManager.GetSection("belnevel.hmi/default");

                if (configSection != null)
                {
                    object setting = configSection["OfficeEnabled"];
                    if (setting != null)
                    {
                        // Only the text "true", in any case, enables it; "yes", "1" or a missing
                        // key give false.
                        if (String.Compare(setting.ToString(), "true", StringComparison.OrdinalIgnoreCase) == 0)
                            _officeEnabled = true;
                    }
                }
                return _officeEnabled;
            }
        }


        /// <summary>
        /// Retrieves whether the auto activate should be performed or not
        /// </summary>
        public static bool AutoActivate
        {
            get
            {
                // Unlike OfficeEnabled, a missing key means true, but any present value other than
                // "true", for example "1", means false.
                bool _autoActivateEnabled = true;

                IDictionary configSection = (IDictionary)ConfigurationManager.GetSection("belnevel.hmi/default");

                if (configSection != null)
                {
                    object setting = configSection["AutoActivate"];
                    if (setting != null)
                    {
                        if (String.Compare(setting.ToString(), "true", StringComparison.OrdinalIgnoreCase) == 0)
                            _autoActivateEnabled = true;
                        else
                            _autoActivateEnabled = false;
                    }
                }
                return _autoActivateEnabled;
            }
        }
        #endregion

        #region Command Ini File Properties

        /// <summary>
        /// Provides static access to configuration section [CommandINI]
        /// </summary>
        public class CommandKeyIni
        {
            #region Static Properties

            /// <summary>
            /// Retrieves the path to the MenuKeyIni as specified in configuration section.
            /// </summary>
            public static string MenuKeyIni
            {
                // The defaults are plain file names. They skip meta expansion and get their folder
                // from ConfigPath.
                get { return GetConfigIniValue("MenuKeyIni", "MenuKey.ini"); }
            }


            /// <summary>
            /// Retrieves the path to the MenuKeyUserIni as specified in configuration section.
            /// </summary>
            public static string MenuKeyUserIni
            {
                get  {   return GetConfigIniValue("MenuKeyUserIni", "MenuKeyUser.ini");  }
            }


            /// <summary>
            /// Retrieves the path to the SoftKeyIni as specified in configuration section.
            /// </summary>
            public static string SoftKeyIni
            {
                get { return GetConfigIniValue("SoftKeyIni", "SoftKey.ini"); }
            }


            /// <summary>
            /// Retrieves the path to the SoftKeyUserIni as specified in configuration section.
            /// </summary>
            public static string SoftKeyUserIni
            {
                get { return GetConfigIniValue("SoftKeyUserIni", "SoftKeyUser.ini"); }
            }


            /// <summary>
            /// Retrieves the full path to the MenuKeyIni. If the path in the configuration section is
            /// a relative path the path will be concatenated with the Configation path sepcified
            /// above.
            /// </summary>
            public static string MenuKeyIniFullPath
            {
                // With no settings this traces as "MenuKey.ini" plus "Config" giving
                // "Config\MenuKey.ini", which MakeFullPath turns into that path under the
                // application base directory.
                get { return GetFullPath(MenuKeyIni, Config.ConfigPath); }
            }


            /// <summary>
            /// Retrieves the full path to the MenuKeyUserIni. If the path in the configuration section is
            /// a relative path the path will be concatenated with the Configation path sepcified
            /// above.
            /// </summary>
            public static string MenuKeyUserIniFullPath
            {
                get { return GetFullPath(MenuKeyUserIni, Config.ConfigPath); }
            }


            /// <summary>
            /// Retrieves the full path to the SoftKeyIni. If the path in the configuration section is
            /// a relative path the path will be concatenated with the Configation path sepcified
            /// above.
            /// </summary>
            public static string SoftKeyIniFullPath
            {
                get { return GetFullPath(SoftKeyIni, Config.ConfigPath); }
            }


            /// <summary>
            /// Retrieves the full path to the SoftKeyUserIni. If the path in the configuration section is
            /// a relative path the path will be concatenated with the Configation path sepcified
            /// above.
            /// </summary>
            public static string SoftKeyUserIniFullPath
            {
                get { return GetFullPath(SoftKeyUserIni, Config.ConfigPath); }
            }


            /// <summary>
            /// A rooted name wins and is returned as is. Otherwise it is combined with path, and
            /// only the combined relative result is resolved against the application base
            /// directory.
            /// </summary>
            internal static string GetFullPath(string name, string path)
            {
                if (Path.IsPathRooted(name))
                {
                    return name;
                }
                else
                {
                    if (Path.IsPathRooted(path))
                    {
                        return Path.Combine(path, name);
                    }
                    else
                    {
                        return MakeFullPath(Path.Combine(path, name));
                    }
                }
            }


            /// <summary>
            /// Sets the process-wide current directory to the application base directory, so the
            /// relative path resolves there, and restores it in finally even if resolving fails.
            /// </summary>
            internal static string MakeFullPath(string path)
            {
                //save current directory
                string currentDir = Directory.GetCurrentDirectory();

                //set current directory to application dir
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

                // remove the file protocol added by the IniFile class on calling GetKeyValue
                string configPath = path;

                int idx = configPath.IndexOf("///", StringComparison.OrdinalIgnoreCase);
                if (idx > -1)
                    configPath = configPath.Substring(idx + 3);

                string configDir;

                try
                {
                    try
                    {
                        // DirectoryInfo is used only to get the normalized absolute FullName. The
                        // target does not have to exist and may be a file.
                        DirectoryInfo di = new DirectoryInfo(configPath);
                        configDir = di.FullName;
                    }
                    catch
                    {
                        // Any exception while resolving, such as invalid characters or a path that
                        // is too long, gives an empty string instead of a path.
                        configDir = "";
                    }
                }
                finally
                {
                    //restore current directory
                    Directory.SetCurrentDirectory(currentDir);
                }

                return configDir;
            }

            #endregion

            #region Private Static Methods

            private static string GetConfigIniValue(string name, string defaultValue)
            {
                string _ConfigIniFile = defaultValue;

                // A configured value is meta-expanded through Config.krcModel, so that field must
                // be set before the property is read; the defaults are returned without expansion.
                NameValueCollection configSection = (NameValueCollection)ConfigurationManager.GetSection("belnevel.hmi/commandini");

                if (configSection != null)
                {
                    object setting = configSection[name];
                    if (setting != null)
                        _ConfigIniFile = Config.krcModel.ExpandMetaPath(setting.ToString());
                }

                return _ConfigIniFile;
            }
            #endregion

        }


        /// <summary>
        /// Provides static access to configuration section [MouseFeature]
        /// </summary>
        public class MouseFeature
        {
            #region Static Properties

            /// <summary>
            /// True if the exit dialog is enabled
            /// False otherwise
            /// </summary>
            public static bool EnableExitDialog
            {
                get
                {
                    // bool.Parse accepts only "true" or "false", in any case and with surrounding
                    // white space; any other configured value throws FormatException to the
                    // caller.
                    return bool.Parse(GetConfigIniValue("EnableExitDialog", "false"));
                }
            }

            /// <summary>
            /// True if HMI is closed by double click
            /// False otherwise
            /// </summary>
            public static bool ExitWithDoubleClick
            {
                get
                {
                    return bool.Parse(GetConfigIniValue("ExitWithDoubleClick", "false"));
                }
            }

            /// <summary>
            /// True if HMI is minimized by double click
            /// False otherwise
            /// </summary>
            public static bool MinimizeWithDoubleClick
            {
                get
                {
                    return bool.Parse(GetConfigIniValue("MinimizeWithDoubleClick", "false"));
                }
            }


            /// <summary>
            /// True if the Message Boxes are shown with one click in navigation bar
            /// False otherwise
            /// </summary>
            public static bool ShowDialogWithClick
            {
                get
                {
                    // This is the only mouse setting that defaults to true when it is not
                    // configured.
                    return bool.Parse(GetConfigIniValue("ShowDialogWithClick", "true"));
                }
            }
            #endregion

            #region Private Static Methods

            /// <summary>
            /// Unlike the command ini helper, the value is returned raw, without meta expansion,
            /// and then parsed by the properties.
            /// </summary>
            private static string GetConfigIniValue(string name, string defaultValue)
            {
                string _configValue = defaultValue;

                NameValueCollection configSection = (NameValueCollection)ConfigurationManager.GetSection("belnevel.hmi/mousefeature");

                if (configSection != null)
                {
                    object setting = configSection[name];
                    if (setting != null)
                        _configValue = setting.ToString();
                }

                return _configValue;
            }
            #endregion

        }
        #endregion
    }
}
