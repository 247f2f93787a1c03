/*
 * Exercises the conversion helpers, starting with RegSave's object-to-dictionary round trip with
 * an encrypted property. It covers SerializableDictionary XML on its own, inside an XmlSerializer
 * wrapper and through a file, and string encryption with and without a check. It also tests
 * PropOrder sorting and attribute lookup through overrides, null-aware GenericCompare,
 * string-to-type conversion, exception message chains and two string extensions. Settings and
 * DerivedSettings are declared in RegistryTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Saver;
using Xunit;

namespace Saver.Tests
{
    /// <summary>
    /// The declaration order B, A, C differs from the PropOrder values, so the test can tell
    /// sorting by attribute from declaration order.
    /// </summary>
    public class Ordered
    {
        [PropOrder(2)]
        public string B { get; set; }
        [PropOrder(1)]
        public string A { get; set; }
        public string C { get; set; }
    }

    /// <summary>
    /// After follows Dict, so its value shows whether reading the dictionary left the reader
    /// positioned at the next element.
    /// </summary>
    public class Wrapper
    {
        public SerializableDictionary<string, string> Dict { get; set; }
        public string After { get; set; }
    }

    public class ConversionTests
    {
        [Fact]
        public void ObjectToDictionaryAndBackWithEncryption()
        {
            var dict = RegSave.ObjectToDictionary(new Settings() { Name = "Ann", Password = "secret", NotSaved = "x" });
            // Only RegSave-marked properties become keys. NotSaved is dropped, and Count appears
            // even though it was never assigned.
            Assert.Equal(new[] { "Count", "Name", "Password" }, dict.Keys.OrderBy(k => k));
            Assert.NotEqual("secret", dict["Password"]);

            var loaded = RegSave.DictionaryToObject<Settings>(dict);
            Assert.Equal("Ann", loaded.Name);
            Assert.Equal("secret", loaded.Password);

            var target = new Settings() { Name = "kept" };
            dict.Remove("Name");
            // Filling an existing target sets only the properties that have keys, so Name keeps
            // "kept" once its key is removed.
            RegSave.DictionaryToObject(target, dict);
            Assert.Equal("kept", target.Name);
            Assert.Equal("secret", target.Password);
        }

        [Fact]
        public void DictionaryToXmlAndBack()
        {
            var dict = new SerializableDictionary<string, string>() { { "a", "1 <&>" }, { "b", "2" } };
            // The value "1 <&>" holds XML special characters that must be escaped and restored for
            // the dictionaries to compare equal.
            Assert.Equal(dict, SerializableDictionary<string, string>.Deserialize(dict.Serialize()));
            Assert.Empty(SerializableDictionary<string, string>.Deserialize(
                new SerializableDictionary<string, string>().Serialize()));

            // Inside a wrapper element the empty dictionary must not consume the parent's end element.
            var serializer = new XmlSerializer(typeof(Wrapper));
            var xml = new StringWriter();
            serializer.Serialize(xml, new Wrapper() { Dict = new SerializableDictionary<string, string>(), After = "x" });
            var wrapper = (Wrapper)serializer.Deserialize(new StringReader(xml.ToString()));
            Assert.Empty(wrapper.Dict);
            Assert.Equal("x", wrapper.After);

            var file = Path.GetTempFileName();
            try
            {
                using (var fs = new FileStream(file, FileMode.Create))
                {
                    dict.Serialize(fs);
                }
                using (var fs = new FileStream(file, FileMode.Open))
                {
                    Assert.Equal(dict, SerializableDictionary<string, string>.Deserialize(fs));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void StringEncryption()
        {
            var enc = StringEncrypter.StringEncrypt("plain text", "key");
            // Two encryptions of the same text with the same key differ, yet decryption still
            // recovers the text, so each call's output varies.
            Assert.NotEqual(enc, StringEncrypter.StringEncrypt("plain text", "key"));
            Assert.Equal("plain text", StringEncrypter.StringDecrypt(enc, "key"));

            var checked_enc = StringEncrypter.StringEncryptWithCheck("plain text", "key");
            Assert.Equal("plain text", StringEncrypter.StringDecryptWithCheck(checked_enc, "key"));
            // A wrong key, or input encrypted without the check, makes StringDecryptWithCheck
            // return an empty string.
            Assert.Equal(String.Empty, StringEncrypter.StringDecryptWithCheck(checked_enc, "other"));
            Assert.Equal(String.Empty, StringEncrypter.StringDecryptWithCheck(enc, "key"));
            Assert.Throws<ArgumentException>(
                () => StringEncrypter.StringEncryptWithCheck("{StringEncrypter.v1}:x", "key"));
        }

        [Fact]
        public void PropertyOrder()
        {
            var ty = typeof(Ordered);
            // With true, only PropOrder-marked properties come back, sorted by Order (A=1, B=2).
            // With false, the unmarked C is included and, ordered as 0, comes first.
            Assert.Equal(new[] { "A", "B" }, PropOrder.GetPropertiesInOrder(ty, true).Select(p => p.Name));
            Assert.Equal(new[] { "C", "A", "B" }, PropOrder.GetPropertiesInOrder(ty, false).Select(p => p.Name));
            Assert.Equal(0, PropOrder.GetOrder(ty.GetProperty("C")));
            // The second argument is the fallback when no attribute exists, so C gives null here,
            // where the one-argument overload gives 0.
            Assert.Null(PropOrder.GetOrder(ty.GetProperty("C"), null));

            var overridden = typeof(DerivedSettings).GetProperty("Name");
            // The override declares no PropOrder, yet GetOrder finds 5 on the base declaration.
            // This matches GetFirstCustomAttribute with inherit true, while inherit false finds
            // none.
            Assert.Equal(5, PropOrder.GetOrder(overridden, null));
            Assert.Null(overridden.GetFirstCustomAttribute<PropOrder>(false));
            Assert.Equal(5, overridden.GetFirstCustomAttribute<PropOrder>(true).Order);
        }

        [Fact]
        public void GenericCompareSortsNullsFirst()
        {
            var list = new List<string>() { "ccc", null, "a", "bb" };
            list.Sort(new GenericCompare<string>((x, y) => x.Length.CompareTo(y.Length)));
            // Null sorts first without reaching the lambda, which would fail on x.Length. The rest
            // sort by length: "a", "bb", "ccc".
            Assert.Equal(new[] { null, "a", "bb", "ccc" }, list);

            var mixed = new GenericCompare<int, string>((x, y) => x.CompareTo(y.Length));
            Assert.Equal(-1, mixed.Compare(1, "ab"));
            // A null right-hand value makes the left one greater, consistent with nulls sorting
            // first.
            Assert.Equal(1, mixed.Compare(1, null));
            // An exception thrown by the comparison delegate is not propagated; the pair counts as
            // equal.
            Assert.Equal(0, new GenericCompare<string>((x, y) => { throw new Exception(); }).Compare("a", "b"));
            Assert.Throws<ArgumentException>(() => new GenericCompare<string>(null));
        }

        [Fact]
        public void StringToObjectAndExceptionMessages()
        {
            Assert.Equal(DayOfWeek.Friday, Tools.StringToObject(typeof(DayOfWeek), "Friday"));
            // Empty input for a nullable enum gives the enum's zero value, Sunday, whereas for
            // int? it gives null two lines below.
            Assert.Equal(DayOfWeek.Sunday, Tools.StringToObject(typeof(DayOfWeek?), String.Empty));
            Assert.Equal(5, Tools.StringToObject(typeof(int?), "5"));
            Assert.Null(Tools.StringToObject(typeof(int?), String.Empty));
            // Null input for string gives String.Empty, while the generic overload on the next
            // lines turns an empty string into null.
            Assert.Equal(String.Empty, Tools.StringToObject(typeof(string), null));
            Assert.Equal("x", Tools.StringToObject<string>("x"));
            Assert.Null(Tools.StringToObject<string>(String.Empty));
            Assert.Equal(typeof(int), Tools.GetUnderlyingTypeIfNullable(typeof(int?)));

            var ex = new Exception("outer", new Exception("middle", new Exception("inner")));
            Assert.Equal(new[] { "outer", "middle", "inner" }, Tools.GetExceptionMessages(ex));
            // The second argument limits depth: 1 stops after the first inner exception, giving
            // two messages instead of three.
            Assert.Equal(new[] { "outer", "middle" }, Tools.GetExceptionMessages(ex, 1));
        }

        [Fact]
        public void StringExtensions()
        {
            Assert.Equal("ababab", "ab".Replicate(3));
            Assert.Equal(String.Empty, "ab".Replicate(0));
            // Every string after the first is replaced by the first, so "-" and "_" become spaces.
            // With no targets the input comes back unchanged.
            Assert.Equal("a b c", "a-b_c".ReplaceMany(" ", "-", "_"));
            Assert.Equal("a-b", "a-b".ReplaceMany(" "));
        }
    }
}
