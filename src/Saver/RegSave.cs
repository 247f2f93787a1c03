/*
 * Attribute that marks which properties are saved, loaded and encrypted, with helpers that move
 * those properties to and from a string dictionary or the per-user registry. Each property's
 * attribute is copied into a fresh RegSave that records the PropertyInfo. CurrentAccess combines
 * the attribute's flags with whether the property can be read or written, and GetRegSaveProps
 * filters on it. Saving and dictionary export use readable entries, while loading and import use
 * writable ones. Encrypted values go through StringEncrypter keyed by the property name, and text
 * is converted back with Tools.StringToObject. Registry writes go through the shared
 * RegistryAccess instance, under a sub-path that defaults to the type's full name.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Saver
{
    public class RegSave
        : Attribute
    {
        [Flags]
        public enum ReadWriteFlag
        {
            Neither = 0x00,
            Read = 0x01,
            Write = 0x02,
            Both = 0x04,
        }

        public bool Save { get; set; }
        public bool Load { get; set; }
        public bool Encrypt { get; set; }

        public PropertyInfo CurrentProperty { get; private set; }
        /// <summary>
        /// Read means the property has a getter and Save is set; Write means it has a setter and
        /// Load is set. A getter-only property with Save and Load both true therefore yields Read.
        /// </summary>
        public ReadWriteFlag CurrentAccess
        {
            get
            {
                if (this.CurrentProperty == null) { return ReadWriteFlag.Neither; }

                var can_get = CurrentProperty.CanRead && Save;
                var can_set = CurrentProperty.CanWrite && Load;

                if (can_get && can_set) { return ReadWriteFlag.Both; }
                if (can_set) { return ReadWriteFlag.Write; }
                if (can_get) { return ReadWriteFlag.Read; }
                return ReadWriteFlag.Neither;
            }
        }

        public RegSave()
        {
            this.Save = true;
            this.Load = true;
            this.Encrypt = false;
        }

        public RegSave(bool save, bool load, bool encrypt)
        {
            this.Save = save;
            this.Load = load;
            this.Encrypt = encrypt;
        }

        /// <summary>
        /// Returns a new instance rather than the attribute itself. The zeroed instance doubles as
        /// the default, so a null property, or one without RegSave, has Save, Load and Encrypt all
        /// false and access Neither.
        /// </summary>
        public static RegSave GetRegSaveAccess(PropertyInfo pi)
        {
            RegSave ret = new RegSave()
            {
                Load = false,
                Save = false,
                Encrypt = false,
                CurrentProperty = pi
            };

            if (pi == null) { return ret; }

            var rs = pi.GetFirstCustomAttribute<RegSave>(ret, true);

            ret.Load = rs.Load;
            ret.Save = rs.Save;
            ret.Encrypt = rs.Encrypt;

            return ret;
        }

        /// <summary>
        /// readable and writable are both requirements, not alternatives. Passing both as true
        /// keeps only Both. Passing both as false keeps every property that isn't excluded for
        /// encryption, including unmarked ones with access Neither.
        /// </summary>
        public static RegSave[] GetRegSaveProps(
            Type ty,
            bool readable,
            bool writable,
            bool includeEncrypted)
        {
            if (ty == null) { return new RegSave[] { }; }
            
            return ty.GetProperties()
                .Select(p => RegSave.GetRegSaveAccess(p))
                .Where(rs =>
                {
                    if (rs.Encrypt && !includeEncrypted) { return false; }

                    var acc = rs.CurrentAccess;

                    if (readable && (acc != ReadWriteFlag.Read && acc != ReadWriteFlag.Both))
                    {
                        return false;
                    }

                    if (writable && (acc != ReadWriteFlag.Write && acc != ReadWriteFlag.Both))
                    {
                        return false;
                    }

                    return true;
                })
                .ToArray();
        }

        /**************************************************************************************/
        public static SerializableDictionary<string, string>
            ObjectToDictionary(object src)
        {
            var ret = new SerializableDictionary<string, string>();

            if (src == null) { return ret; }

            RegSave[] rs = RegSave.GetRegSaveProps(src.GetType(), true, false, true);
            foreach (RegSave r in rs)
            {
                // The value is formatted to text, so a null property gives an empty string and is
                // left out of the dictionary rather than stored as empty.
                string val = String.Format("{0}", r.CurrentProperty.GetValue(src, null));
                if (!String.IsNullOrEmpty(val))
                {
                    if (r.Encrypt)
                    {
                        val = StringEncrypter.StringEncryptWithCheck(val, r.CurrentProperty.Name);
                    }

                    ret[r.CurrentProperty.Name] = val;
                }
            }
            return ret;
        }

        public static object
            DictionaryToObject(
                object target,
                SerializableDictionary<string, string> data)
        {
            // A null or empty dictionary returns the target unchanged. Keys that are absent from
            // data, or that have empty values, leave their properties as they were.
            if (target == null || data == null || data.Count == 0) { return target; }

            RegSave[] rs = RegSave.GetRegSaveProps(target.GetType(), false, true, true);
            foreach (RegSave r in rs)
            {
                string val = String.Empty;
                if (data.TryGetValue(r.CurrentProperty.Name, out val)
                    && !String.IsNullOrEmpty(val))
                {
                    if (r.Encrypt)
                    {
                        val = StringEncrypter.StringDecryptWithCheck(val, r.CurrentProperty.Name);
                    }
                    r.CurrentProperty.SetValue(target, Tools.StringToObject(r.CurrentProperty.PropertyType, val), null);
                }
            }

            return target;
        }

        public static T
            DictionaryToObject<T>(SerializableDictionary<string, string> data)
            where T : class, new()
        {
            // The new() constraint allows a blank T to be created; the cast returns that same
            // instance after it is filled in.
            return RegSave.DictionaryToObject(new T(), data) as T;
        }

        public static void
            ProperyChangeRegSave(object o, string propertyName)
        {
            if (o == null) { return; }
            // Saves only the named property, under the sub-path of the object's full type name,
            // e.g. "Saver.Settings".
            RegSave.SaveRegSaveProperties(o, o.GetType().FullName, new string[] { propertyName });
        }

        public static void 
            ProperyChangeRegSave(
            object o,
            string propertyName,
            string subPath)
        {
            RegSave.SaveRegSaveProperties(o, subPath, new string[] { propertyName });
        }

        public static void
            SaveRegSaveProperties(object o)
        {
            RegSave.SaveRegSaveProperties(o, null);
        }

        public static void
            SaveRegSaveProperties(
            object o,
            string[] propertyNames)
        {
            if (o == null) { return; }
            RegSave.SaveRegSaveProperties(o, o.GetType().FullName, propertyNames);
        }

        public static void
            SaveRegSaveProperties(
                object o,
                string subPath,
                string[] propertyNames)
        {
            if (o == null) { return; }
            // A null or empty name list means every readable marked property. Otherwise only
            // properties whose names match exactly are used.
            bool AnyProp = (propertyNames == null || (propertyNames.Count() == 0));

            var rss = RegSave
                .GetRegSaveProps(o.GetType(), true, false, true)
                .Where(itm => (AnyProp
                    || propertyNames.Contains(itm.CurrentProperty.Name)));

            foreach (RegSave rs in rss)
            {
                // Unlike ObjectToDictionary, empty values are still passed on. An empty
                // unencrypted string makes RegistryAccessor.Set delete the registry value.
                string val = String.Format("{0}", rs.CurrentProperty.GetValue(o, null));
                if (rs.Encrypt)
                {
                    val = StringEncrypter.StringEncryptWithCheck(val, rs.CurrentProperty.Name);
                }
                RegistryAccess.Set(rs.CurrentProperty.Name, val,
                                   RegistryAccessor.EscapeSubPath(subPath));
            }
        }

        /*********************/
        public static void LoadRegSaveProperties(object o)
        {
            RegSave.LoadRegSaveProperties(o, null);
        }
        
        public static void LoadRegSaveProperties(
            object o,
            string[] propertyNames)
        {
            if (o == null) { return; }
            RegSave.LoadRegSaveProperties(o, o.GetType().FullName, propertyNames);
        }

        public static void LoadRegSaveProperties(
            object o,
            string subPath,
            string[] propertyNames)
        {
            if (o == null) { return; }

            string escaped_sub_path = RegistryAccessor.EscapeSubPath(subPath);
            bool AnyProp = (propertyNames == null || (propertyNames.Count() == 0));

            var rss = RegSave
                .GetRegSaveProps(o.GetType(), false, true, true)
                .Where(itm => (AnyProp
                    || propertyNames.Contains(itm.CurrentProperty.Name)));

            foreach (RegSave rs in rss)
            {
                string val = String.Format("{0}",
                    RegistryAccess.Get(rs.CurrentProperty.Name, escaped_sub_path,
                                       String.Empty));
                // Decryption runs before the empty check, so a missing registry value reaches
                // StringDecryptWithCheck as an empty string. Only a non-empty result is converted
                // and assigned; other properties stay unchanged.
                if (rs.Encrypt)
                {
                    val = StringEncrypter.StringDecryptWithCheck(val, rs.CurrentProperty.Name);
                }
                if (!String.IsNullOrEmpty(val))
                {
                    rs.CurrentProperty.SetValue(o, Tools.StringToObject(rs.CurrentProperty.PropertyType, val), null);
                }
            }
        }

        /// <summary>
        /// Builds text such as "Name: Load, Save: Current Access: Both". Trimming strips the
        /// trailing ", ", or the lone ": " when no flags are set, which gives "Name: Current
        /// Access: Neither".
        /// </summary>
        public override string ToString()
        {
            var name_and_flags =
                (this.CurrentProperty == null ? "(Property Not Set)" : this.CurrentProperty.Name)
                + ": "
                + (this.Load ? "Load, " : "")
                + (this.Save ? "Save, " : "")
                + (this.Encrypt ? "Enc, " : "");


            return String.Concat(
                name_and_flags.Trim(',', ':', ' '), ": Current Access: ",
                this.CurrentAccess);
        }
    }
}
