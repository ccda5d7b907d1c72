using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace obveza.Tools
{
    /// <summary>
    /// A group of settings kept in one section of a CfgData: each public read-write property
    /// without [XmlIgnore] is the key prefix + property name. Public ConfigSection fields are
    /// kept in the same section. string[] values are written separated by ';'.
    /// </summary>
    public abstract class ConfigSection
    {
        protected virtual string GetSubSectionPrefix()
        {
            return "";
        }

        /// <summary>Keys missing from the section leave their property as it is.</summary>
        public void Load(CfgData cfgData, string sectionName)
        {
            foreach (PropertyInfo property in StoredProperties())
                LoadPropertyValue(cfgData, property, sectionName);
            foreach (ConfigSection nested in NestedSections())
                nested.Load(cfgData, sectionName);
        }

        public void Save(CfgData cfgData, string sectionName)
        {
            foreach (PropertyInfo property in StoredProperties())
                cfgData.Set(sectionName, GetSubSectionPrefix() + property.Name, ToText(property.GetValue(this)));
            foreach (ConfigSection nested in NestedSections())
                nested.Save(cfgData, sectionName);
        }

        /// <summary>A value that does not convert to the property type throws ObvezaException naming file, section and key.</summary>
        protected virtual void LoadPropertyValue(CfgData cfgData, PropertyInfo fi, string sectionName)
        {
            string key = GetSubSectionPrefix() + fi.Name;
            string text = cfgData.Get(sectionName, key);
            if (text == null)
                return;
            try
            {
                fi.SetValue(this, FromText(text, fi.PropertyType));
            }
            catch (Exception ex)
            {
                throw new ObvezaException($"{cfgData.FileName}: [{sectionName}] {key} = \"{text}\" is not a valid {fi.PropertyType.Name}", ex);
            }
        }

        /// <summary>Text form of a stored value; an enum value is written by its first declared name.</summary>
        public static string ToText(object value)
        {
            if (value is string[] list)
                return string.Join(";", list);
            if (value is Enum)
                return value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.GetValue(null).Equals(value))?.Name ?? value.ToString();
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }

        private static object FromText(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            if (type == typeof(string[]))
                return text.Length == 0 ? new string[0] : text.Split(';').Select(s => s.Trim()).ToArray();
            if (type.IsEnum)
            {
                object value = Enum.Parse(type, text, true);
                if (!Enum.IsDefined(type, value))
                    throw new ArgumentOutOfRangeException(nameof(text));
                return value;
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private PropertyInfo[] StoredProperties()
        {
            return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(XmlIgnoreAttribute), true))
                .ToArray();
        }

        private ConfigSection[] NestedSections()
        {
            return GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Where(f => typeof(ConfigSection).IsAssignableFrom(f.FieldType))
                .Select(f => (ConfigSection)f.GetValue(this)).Where(s => s != null).ToArray();
        }
    }
}
