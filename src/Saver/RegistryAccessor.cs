/*
 * Reads and writes values under HKEY_CURRENT_USER\SOFTWARE\CompanyRoot\AppName, optionally below a
 * sub-path. Every public method turns its sub-path into a full key path with GetFullKeyPath, then
 * opens the key for that one call and closes it again. Get and GetInt return a caller-supplied
 * default when the key or value is missing or an error occurs. Set creates keys as needed and
 * treats null or empty strings as deletes. SavePublicProperties and LoadPublicProperties walk an
 * object's public read-write properties and move each one through Set or Get.
 */
using System;
using System.IO;
using System.Reflection;
using System.Linq;
using Microsoft.Win32;

namespace Saver
{
    public class RegistryAccessor
    {
        /// <summary>
        /// Shared by all instances and filled on first use of AssemblyName.
        /// </summary>
        private static string assemblyName;

        private string COMPANY_ROOT { get; set; }
        private string APP_NAME { get; set; }

        private string FullAppRoot
        {
            get
            {
                return Path.Combine(this.COMPANY_ROOT,  // "SOFTWARE\\"
                                    this.APP_NAME);
            }
        }

        /*********************/
        private static string AssemblyName
        {
            get
            {
                // Takes the first non-null of the entry, calling and executing assemblies, then
                // the assembly that defines Log. The entry assembly can be null, for example under
                // an unmanaged host.
                if (String.IsNullOrEmpty(assemblyName))
                {
                    Assembly asmbly = Assembly.GetEntryAssembly();
                    if (asmbly == null) { asmbly = Assembly.GetCallingAssembly(); }
                    if (asmbly == null) { asmbly = Assembly.GetExecutingAssembly(); }
                    if (asmbly == null) { asmbly = Assembly.GetAssembly(typeof(Log)); }
                    if (asmbly != null)
                    {
                        assemblyName = asmbly.GetName().Name;
                    }
                    else
                    {
                        assemblyName = "UnknownAssembly";
                    }
                }
                return assemblyName;
            }
        }

        /// <summary>
        /// With no arguments, a fixed default company root is used.
        /// </summary>
        public RegistryAccessor()
            : this("SellaVia", AssemblyName)
        { }
        
        public RegistryAccessor(string CompanyRoot)
            : this(CompanyRoot, AssemblyName)
        { }
        
        public RegistryAccessor(string CompanyRoot, string AppName)
        {
            if (String.IsNullOrEmpty(CompanyRoot))
            {
                throw new ArgumentException("COMPANY_ROOT cannot be blank", "CompanyRoot");
            }
            if (String.IsNullOrEmpty(AppName))
            {
                throw new ArgumentException("APP_NAME cannot be blank", "AppName");
            }

            // With root "Acme" and app "Tool", FullAppRoot becomes SOFTWARE\Acme\Tool.
            this.COMPANY_ROOT = Path.Combine("SOFTWARE\\", CompanyRoot);
            this.APP_NAME = AppName;
        }

        /// <summary>
        /// Strips leading and trailing backslashes first and then whitespace, so "\Form\" becomes
        /// "Form". Null or empty gives an empty string, which callers read as the app root itself.
        /// </summary>
        public static string EscapeSubPath(string subPath)
        {
            if (String.IsNullOrEmpty(subPath)) { return String.Empty; }
            return subPath.Trim('\\').Trim();
        }

        private string GetFullKeyPath(string subPath)
        {
            subPath = EscapeSubPath(subPath);

            // With sub-path "Form\Grid" the key becomes SOFTWARE\Acme\Tool\Form\Grid, while an
            // empty sub-path targets SOFTWARE\Acme\Tool.
            return String.IsNullOrEmpty(subPath)
                ? this.FullAppRoot
                : Path.Combine(this.FullAppRoot, subPath);
        }

        /// <summary>
        /// Given a key name, give me the associated string
        /// </summary>
        /// <param name="sKey">Registry Key Name</param>
        /// <returns>The value associated with the key</returns>
        public string Get(string sKey)
        {
            return Get(sKey, String.Empty, String.Empty);
        }
        public string Get(string sKey, string ErrorDefault)
        {
            return Get(sKey, String.Empty, ErrorDefault);
        }
        public string Get(string sKey, string sSubPath, string ErrorDefault)
        {
            return GetFrom(sKey, GetFullKeyPath(sSubPath), ErrorDefault);
        }

        /// <summary>
        /// Opens the key read-only. A missing key or any exception returns ErrorDefault unchanged,
        /// while a value that is present is formatted to text.
        /// </summary>
        private string GetFrom(string sKey, string sFullPath, string ErrorDefault)
        {
            try
            {
                using (RegistryKey rkTarget = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(sFullPath))
                {
                    if (rkTarget != null)
                    {
                        // A missing value returns ErrorDefault as well.
                        return String.Format("{0}", rkTarget.GetValue(sKey, ErrorDefault));
                    }
                }
            }
            catch (Exception) { }
            return ErrorDefault;
        }

        public int GetInt(string sKey, int ErrorDefault)
        {
            return GetInt(sKey, string.Empty, ErrorDefault);
        }

        public int GetInt(string sKey, string sSubPath, int ErrorDefault)
        {
            int ret;
            // The default is passed through as text, so a missing value parses back to
            // ErrorDefault. A stored value that isn't a whole number, such as "abc" with default
            // 5, also yields 5.
            return Int32.TryParse(Get(sKey, sSubPath, ErrorDefault.ToString()),
                                  out ret)
                                      ? ret
                                      : ErrorDefault;
        }

        public bool Set(string sKey, object sValue)
        {
            return Set(sKey, sValue, String.Empty);
        }

        public bool Set(string sKey, object sValue, string sSubPath)
        {
            string full_key_path = GetFullKeyPath(sSubPath);

            var ret = true;

            // Only null and empty strings count as deletes; other values, such as 0 or an empty
            // array, are written.
            bool is_deleting = (sValue == null)
                             ? true
                             : (sValue.GetType() == typeof(string) && String.IsNullOrEmpty(String.Format("{0}", sValue)));

            RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(full_key_path, true);
            // A delete aimed at an absent key returns false and creates nothing, while a write
            // creates the whole path.
            if (regKey == null)
            {
                if (is_deleting)
                {
                    ret = false;
                }
                else
                {
                    regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(full_key_path);
                }

            }
            if (ret)
            {
                if (is_deleting)
                {
                    try
                    {
                        // Deleting a value that isn't there is not an error and leaves ret true.
                        if (regKey.GetValue(sKey) != null)
                        {
                            regKey.DeleteValue(sKey);
                        }
                    }
                    catch (Exception)
                    {
                        ret = false;
                    }
                }
                else
                {
                    // SetValue picks the registry kind from the .NET type, e.g. int as DWORD and
                    // string as REG_SZ. Its exceptions reach the caller after the key is closed.
                    try
                    {
                        regKey.SetValue(sKey, sValue);
                    }
                    catch
                    {
                        regKey.Close();
                        throw;
                    }
                }
            }

            // Errors while closing are swallowed, so they never change the returned result.
            try
            {
                regKey.Close();
                regKey.Dispose();
            }
            catch { }
            return ret;
        }

        /// <summary>
        /// Deletes the entire subkey tree including children.
        /// </summary>
        public void DeleteKey()
        {
            // COMPANY_ROOT must exist; DeleteSubKeyTree throws when the app key beneath it is
            // missing.
            using (RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(this.COMPANY_ROOT, true))
            {
                if (regKey != null)
                {
                    regKey.DeleteSubKeyTree(this.APP_NAME);
                }
            }
        }

        /// <summary>
        /// Deletes the subkey (sSubPath) and all children at the given location. 
        /// If sSubPath is blank, the whole APP_NAME key is deleted.
        /// </summary>
        /// <param name="sSubPath">Subpath to delete (typically a captialized class name)</param>
        public void DeleteKey(string sSubPath)
        {
            if (String.IsNullOrEmpty(sSubPath)) { this.DeleteKey(); return; }

            using (RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(this.FullAppRoot, true))
            {
                if (regKey != null)
                {
                    // The sub-path is relative to the app root, so "Form" removes
                    // SOFTWARE\CompanyRoot\AppName\Form and everything under it.
                    regKey.DeleteSubKeyTree(EscapeSubPath(sSubPath));
                }
            }
        }

        public string[] GetSubKeyNames()
        {
            return this.GetSubKeyNames(string.Empty);
        }

        public string[] GetSubKeyNames(string sSubPath)
        {
            // A missing key yields an empty array rather than null.
            using (RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GetFullKeyPath(sSubPath)))
            {
                if (regKey != null)
                {
                    return regKey.GetSubKeyNames();
                }
            }
            return new string[] { };
        }

        public int SavePublicProperties(object dataItem)
        {
            if (dataItem == null) { return 0; }
            // Uses the short type name, so a Settings object is stored under the app root's
            // Settings key.
            return this.SavePublicProperties(dataItem, dataItem.GetType().Name);
        }

        public int SavePublicProperties(object dataItem, string SubPath)
        {
            var ret = 0;

            if (dataItem == null) { return ret; }

            // Only properties with both a getter and a setter are handled, so the same set can be
            // loaded back.
            var pi_list = dataItem.GetType().GetProperties()
                .Where(itm => (itm.CanRead
                            && itm.CanWrite));

            foreach (PropertyInfo pi in pi_list)
            {
                // Counts only values that Set reports as successful. A null property whose key
                // doesn't exist yet is a failed delete and is not counted.
                if (this.Set(pi.Name, pi.GetValue(dataItem, null), SubPath))
                {
                    ret++;
                }
            }

            return ret;
        }

        public T LoadPublicProperties<T>()
        {
            return this.LoadPublicProperties<T>(typeof(T).Name);
        }

        public T LoadPublicProperties<T>(string SubPath)
        {
            // T needs a public parameterless constructor.
            T ret = Activator.CreateInstance<T>();
            this.LoadPublicProperties(ret, SubPath);
            return ret;
        }

        public int LoadPublicProperties(object dataItem)
        {
            if (dataItem == null) { return 0; }
            return this.LoadPublicProperties(dataItem, dataItem.GetType().Name);
        }

        public int LoadPublicProperties(object dataItem, string SubPath)
        {
            var ret = 0;

            if (dataItem == null) { return ret; }

            var pi_list = dataItem.GetType().GetProperties()
                .Where(itm => (itm.CanRead
                            && itm.CanWrite));

            foreach (PropertyInfo pi in pi_list)
            {
                // Empty or missing values are skipped, so those properties keep their constructed
                // values and are not counted.
                string prop_val = this.Get(pi.Name, SubPath, String.Empty);
                if (!String.IsNullOrEmpty(prop_val))
                {
                    pi.SetValue(dataItem, Tools.StringToObject(pi.PropertyType, prop_val), null);
                    ret++;
                }
            }

            return ret;
        }
    }
}
