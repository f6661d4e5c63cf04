/*
 * Pairs a key name with its password as a value object that round-trips through the name and value
 * attributes of an XML element. LiUtil adds an element-by-element array comparison.
 */
using System.Xml.Linq;

namespace Meltalor.Core
{
    public interface ILiXmlSerializable
    {
        void serialize(XElement element);
        void deserialize(XElement element);
    }

    public static class LiUtil
    {
        public static bool isEqual<T>(T[] a, T[] b)
        {
            // Two null arrays are equal; a null array and a non-null array are not.
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
                if (!Equals(a[i], b[i]))
                    return false;
            return true;
        }
    }

    /// <summary>
    /// A named password that decrypts the files recorded with that key name.
    /// </summary>
    public class LiKey : ILiXmlSerializable
    {
        public string name { get; private set; }
        public string value { get; private set; }

        public LiKey(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        public LiKey(XElement element)
        {
            deserialize(element);
        }

        public void serialize(XElement element)
        {
            element.SetAttributeValue("name", name);
            element.SetAttributeValue("value", value);
        }

        public void deserialize(XElement element)
        {
            // Attribute returns null when the attribute is absent, so a missing name or value
            // throws NullReferenceException here.
            name = element.Attribute("name").Value;
            value = element.Attribute("value").Value;
        }

        public override bool Equals(object obj)
        {
            var key = obj as LiKey;
            return key != null && key.name == name && key.value == value;
        }

        public override int GetHashCode()
        {
            // Equal keys build the same joined string and so get the same hash.
            return (name + "=" + value).GetHashCode();
        }
    }
}
