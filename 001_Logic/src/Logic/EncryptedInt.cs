/*
 * Keeps an int XOR-masked with the hash of its key, so the raw field never holds the plain number.
 * Value decodes on read and encodes on write, while ParseXml and ToXml move the masked number as
 * is, so saved XML must be read back with the same key.
 */
using System.Xml.Linq;
using Lorrevia.Utils;

namespace Logic
{
    class EncryptedInt
    {
        int value;
        string key;

        public EncryptedInt(string key, int defaultValue)
        {
            this.key = key;
            this.value = Encrypt(key, defaultValue);
        }

        public int Value
        {
            get { return Decrypt(value, key); }
            set { this.value = Encrypt(key, value); }
        }

        public void ParseXml(XElement xe, string attribute)
        {
            if (XDocHelper.HasAttribute(xe, attribute))
            {
                this.value = XDocHelper.ParseIntAttribute(xe, attribute);
            }
        }

        public void ToXml(XElement xe, string attribute)
        {
            XDocHelper.SetIntAttribute(xe, attribute, this.value);
        }

        /// <summary>
        /// XOR undoes itself, so Encrypt and Decrypt run the same operation.
        /// </summary>
        static int Encrypt(string key, int value)
        {
            return value ^ key.GetHashCode();
        }

        static int Decrypt(int value, string key)
        {
            return value ^ key.GetHashCode();
        }
    }
}
