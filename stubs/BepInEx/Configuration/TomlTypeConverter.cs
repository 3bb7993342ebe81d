// Replacement for BepInEx's TomlTypeConverter: setting values to and from their text in the config file.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    internal static class TomlTypeConverter
    {
        public static string ConvertToString(object value)
        {
            switch (value)
            {
                case bool b:
                    return b ? "true" : "false";
                case float f:
                    return f.ToString("R", CultureInfo.InvariantCulture);
                case int i:
                    return i.ToString(CultureInfo.InvariantCulture);
                case Color c:
                    return string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(x => ((int)Math.Round(x * 255)).ToString("X2")));
                // Other types fall back to ToString and strings are written unescaped; BepInEx
                // escapes strings and throws for a type with no converter.
                default:
                    return value.ToString();
            }
        }

        public static object ConvertToValue(string text, Type type)
        {
            if (type == typeof(bool))
            {
                return bool.Parse(text);
            }

            if (type == typeof(float))
            {
                return float.Parse(text, CultureInfo.InvariantCulture);
            }

            if (type == typeof(int))
            {
                return int.Parse(text, CultureInfo.InvariantCulture);
            }

            if (type == typeof(Color))
            {
                float Channel(int i) => Convert.ToByte(text.Substring(i * 2, 2), 16) / 255f;
                return new Color(Channel(0), Channel(1), Channel(2), Channel(3));
            }

            return type.IsEnum ? Enum.Parse(type, text, true) : text;
        }
    }
}
