using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NotifierLight
{
    /// <summary>
    /// Offers every ILightSequenceFactory's pattern by name in a property grid, with the pattern's
    /// own settings under it; Json keeps a pattern as its name and settings.
    /// </summary>
    public class LightSequenceConverter : TypeConverter
    {
        /// <summary>
        /// Composes MEF imports into an object; set by Plugins.
        /// </summary>
        public static Action<object> Compose;

        private class Factories
        {
            [ImportMany(typeof(ILightSequenceFactory))]
            public ILightSequenceFactory[] All { get; set; }
        }

        private static LightSequence[] CreateAll()
        {
            var factories = new Factories();
            if (Compose != null) Compose(factories);
            return (factories.All ?? new ILightSequenceFactory[0]).Select(f => f.CreateSequence()).ToArray();
        }

        /// <summary>
        /// A new pattern of the given name, or null when no factory makes it.
        /// </summary>
        public static LightSequence Create(string name)
        {
            return CreateAll().FirstOrDefault(s => s.Name == name);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(CreateAll());
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var name = value as string;
            if (name == null) return base.ConvertFrom(context, culture, value);
            // Choosing the pattern in use again keeps it with its settings.
            var current = context != null && context.PropertyDescriptor != null ? context.PropertyDescriptor.GetValue(context.Instance) as LightSequence : null;
            return current != null && current.Name == name ? current : Create(name);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is LightSequence)
                return ((LightSequence)value).Name;
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context) { return true; }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            return TypeDescriptor.GetProperties(value, attributes);
        }

        /// <summary>
        /// Writes a pattern as {"Name": ..., setting: value, ...} and reads it back through the
        /// factory of that name; an unknown name reads as null.
        /// </summary>
        public class Json : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(LightSequence).IsAssignableFrom(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("Name");
                writer.WriteValue(((LightSequence)value).Name);
                foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(value))
                {
                    if (p.IsReadOnly) continue;
                    writer.WritePropertyName(p.Name);
                    serializer.Serialize(writer, p.GetValue(value));
                }
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null) return null;
                var o = JObject.Load(reader);
                var seq = Create((string)o["Name"]);
                if (seq == null) return null;
                foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(seq))
                {
                    if (!p.IsReadOnly && o[p.Name] != null)
                        p.SetValue(seq, o[p.Name].ToObject(p.PropertyType, serializer));
                }
                return seq;
            }
        }
    }
}
