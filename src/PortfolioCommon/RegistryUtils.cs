using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;

namespace PortfolioCommon
{
    /// <summary>
    /// Named values under the current user's key of the product (Mono keeps the key in a file).
    /// Strings are stored as strings, other serializable values in binary form.
    /// </summary>
    public static class RegistryUtils
    {
        public static string RegistryPath = @"Software\AlviZo\Portfolio";

        /// <summary>
        /// Gives _default where nothing is stored under _name.
        /// </summary>
        public static T LoadParam<T>(string _name, T _default)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath))
            {
                object value = key == null ? null : key.GetValue(_name);
                if (value == null)
                    return _default;
                byte[] bytes = value as byte[];
                if (bytes != null && typeof(T) != typeof(byte[]))
                {
                    using (MemoryStream stream = new MemoryStream(bytes))
                        return (T)new BinaryFormatter().Deserialize(stream);
                }
                return (T)value;
            }
        }

        public static void SaveParam<T>(string _name, T _value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath))
            {
                if (_value is string)
                {
                    key.SetValue(_name, _value);
                    return;
                }
                using (MemoryStream stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, _value);
                    key.SetValue(_name, stream.ToArray(), RegistryValueKind.Binary);
                }
            }
        }
    }
}
