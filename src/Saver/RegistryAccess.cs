/*
 * Static front over one shared RegistryAccessor, so callers can read and write per-user registry
 * values without holding an instance. Every method forwards to the current instance. Reset swaps
 * in a new instance with a different company root or application name, and calls made after it use
 * the new location. The first instance uses the accessor's default root and application name.
 */
namespace Saver
{
    /* Registry contains stuff you'd probably want to save for the entire logged in user 
     *  (every program, every app) */

    public static class RegistryAccess
    {
        /*************/
        private static RegistryAccessor Instance = new RegistryAccessor();
        public static void Reset()
        {
            // This is a plain reassignment. The old instance holds no open keys, because each
            // accessor call opens and closes its own.
            Instance = new RegistryAccessor();
        }
        public static void Reset(string CompanyRoot)
        {
            Instance = new RegistryAccessor(CompanyRoot);
        }
        public static void Reset(string CompanyRoot, string AppName)
        {
            Instance = new RegistryAccessor(CompanyRoot, AppName);
        }

        public static string Get(string sKey)
        {
            return Instance.Get(sKey);
        }
        public static string Get(string sKey, string ErrorDefault)
        {
            return Instance.Get(sKey, ErrorDefault);
        }
        public static string Get(string sKey, string sSubPath, string ErrorDefault)
        {
            return Instance.Get(sKey, sSubPath, ErrorDefault);
        }

        public static int GetInt(string sKey, int ErrorDefault)
        {
            return Instance.GetInt(sKey, ErrorDefault);
        }
        public static int GetInt(string sKey, string sSubPath, int ErrorDefault)
        {
            return Instance.GetInt(sKey, sSubPath, ErrorDefault);
        }

        /// <summary>
        /// A null or empty string value deletes the stored value instead of writing it. The result
        /// is false only when that delete finds no key or fails.
        /// </summary>
        public static bool Set(string sKey, object sValue)
        {
            return Instance.Set(sKey, sValue);
        }
        public static bool Set(string sKey, object sValue, string sSubPath)
        {
            return Instance.Set(sKey, sValue, sSubPath);
        }

        public static void DeleteKey()
        {
            Instance.DeleteKey();
        }
        public static void DeleteKey(string sSubPath)
        {
            // sSubPath = "Form" for address of "HKCU\Software\Company_Root\AppName\Form"
            Instance.DeleteKey(sSubPath);
        }


        public static string[] GetSubKeyNames()
        {
            return Instance.GetSubKeyNames();
        }

        public static string[] GetSubKeyNames(string sSubPath)
        {
            return Instance.GetSubKeyNames(sSubPath);
        }


        /// <summary>
        /// The sub-path defaults to the object's short type name, while RegSave uses the full name,
        /// so the two helpers store the same type under different keys.
        /// </summary>
        public static int SavePublicProperties(object dataItem)
        {
            return Instance.SavePublicProperties(dataItem);
        }
        public static int SavePublicProperties(object dataItem, string SubPath)
        {
            return Instance.SavePublicProperties(dataItem, SubPath);
        }

        public static T LoadPublicProperties<T>()
        {
            return Instance.LoadPublicProperties<T>();
        }
        public static T LoadPublicProperties<T>(string SubPath)
        {
            return Instance.LoadPublicProperties<T>(SubPath);
        }

        public static int LoadPublicProperties(object dataItem)
        {
            return Instance.LoadPublicProperties(dataItem);
        }
        public static int LoadPublicProperties(object dataItem, string SubPath)
        {
            return Instance.LoadPublicProperties(dataItem, SubPath);
        }
    }
}
