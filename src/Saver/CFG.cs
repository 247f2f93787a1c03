using System;
using System.Configuration;
using System.Linq;

namespace Saver
{
    public static class CFG
    {
        private const string KEY_ENVIRONMENT = "Environment";
        private const string KEY_PRODUCTION_ENVIRONMENT = "ProductionEnvironment";
        private const string LOCAL_ENVIRONMENT_NAME = "LOCAL";

        public const bool DEBUG =
#if DEBUG
            true;
#else
            false;
#endif

        public static void ClearCache()
        {
            _Environment = String.Empty;
            _IsProduction = null;


        }

        #region functions additional environment settings

        public static string AppSetting(string Key)
        {
            return AppSetting(Key, false);
        }
        public static string AppSetting(string Key, string ErrorDefault)
        {
            return AppSetting(Key, false, false, ErrorDefault);
        }

        public static string AppSetting(string Key, bool EnvironmentSpecific)
        {
            return AppSetting(Key, EnvironmentSpecific, false, String.Empty);
        }

        public static string AppSetting(string Key, bool EnvironmentSpecific, bool ThrowErrors, string ErrorDefault)
        {
            var full_key = ((EnvironmentSpecific && (!String.IsNullOrEmpty(Environment)))
                ? (Environment + "_")
                : "") + Key;
            var exception_text = string.Empty;
            Exception ex = null;
            string ret = ErrorDefault;

            try
            {
                if (EnvironmentSpecific && !ConfigurationManager.AppSettings.AllKeys.Contains(full_key))
                {
                    if (ThrowErrors)
                    {
                        exception_text += 
                            "Error getting configuration value for [" + full_key + "]. " +
                            "Make sure Environment setting is set and config setting is present.  " +
                            "Trying with generic key.  ";
                    }
                    full_key = Key;
                }

                ret = (ConfigurationManager.AppSettings[full_key] ?? "").Trim();
                if (String.IsNullOrEmpty(ret))
                {
                    if (!ConfigurationManager.AppSettings.AllKeys.Contains(full_key))
                    {
                        ret = ErrorDefault;
                        if (ThrowErrors)
                        {
                            exception_text += 
                                "Error getting configuration value for [" + full_key + "]. " +
                                "Make sure the value exists in the proper web.config and/or machine.config.";
                        }
                    }
                }
                if (!ThrowErrors || String.IsNullOrEmpty(exception_text))
                {
                    return ret;
                }
            }
            catch (Exception e)
            {
                ret = ErrorDefault;
                ex = e;
            }

            if (ThrowErrors)
            {
                throw new Exception(exception_text, ex);
            }

            return ret;
        }

        public static int? AppSettingInt(string Key, bool EnvironmentSpecific, int? errorDefault)
        {
            int x;
            if (Int32.TryParse(AppSetting(Key, EnvironmentSpecific, false, string.Empty), out x))
            {
                return x;
            }
            return errorDefault;
        }

        public static string EnvironmentSetting(string Key)
        {
            return AppSetting(Key, true);
        }
        public static string EnvironmentSetting(string Key, string ErrorDefault)
        {
            return AppSetting(Key, true, false, ErrorDefault);
        }

        #endregion


        /**********************************/

        private static string _Environment;
        public static string Environment
        {
            get
            {
                if (String.IsNullOrEmpty(_Environment))
                {
                    _Environment = String.Format("{0}",
                                                 ConfigurationManager.AppSettings[KEY_ENVIRONMENT])
                                                 .Trim();
                    if (String.IsNullOrEmpty(_Environment))
                    {
                        throw new Exception("App Setting for \"Environment\" was not found. Ensure " +
                                            "the machine.config (or app.config or web.config) has a valid " +
                                            "non-blank AppSetting for the Environment.");
                    }
                }
                return _Environment;
            }
        }
        
        private static bool? _IsProduction = null;
        public static bool IsProduction
        {
            get
            {
                if (!_IsProduction.HasValue)
                {
                    var config_prod_envs = CFG.AppSetting(KEY_PRODUCTION_ENVIRONMENT, false, false, String.Empty)
                                               .ToUpper();
                    var current_env = CFG.Environment.ToUpper();
                    if (String.IsNullOrEmpty(config_prod_envs))
                    {
                        throw new Exception("App Setting for \"" + KEY_PRODUCTION_ENVIRONMENT + "\" was not found.");
                    }
                    _IsProduction = config_prod_envs.Split(' ', ',', ';', '|', '\n', '\r').Contains(current_env);
                }
                return _IsProduction.Value;
            }
        }
        public static bool IsLocal
        {
            get
            {
                return CFG.Environment.ToUpper() == LOCAL_ENVIRONMENT_NAME;
            }
        }
    }
}
