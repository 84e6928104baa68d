// Plain stand-in for BepInEx's ConfigEntryBase and ConfigEntry<T>: a bound setting's value, which
// raises SettingChanged when it changes.
using System;
using System.Globalization;

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigDefinition definition, ConfigDescription description)
        {
            Definition = definition;
            Description = description;
        }

        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; }

        internal abstract string Serialize();

        internal abstract void Deserialize(string text);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(definition, description)
        {
            value = defaultValue;
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                // Unlike BepInEx, the file is not saved here; BepInEx saves it on each change
                // while SaveOnConfigSet is on, its default.
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue => value;

        internal override string Serialize()
        {
            return value is bool on ? (on ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        // A value that can't be read leaves the default, as BepInEx does.
        internal override void Deserialize(string text)
        {
            // BepInEx logs a warning for an unreadable value; this stub stays silent.
            try
            {
                Value = typeof(T).IsEnum
                    ? (T)Enum.Parse(typeof(T), text, true)
                    : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception error) when (error is FormatException || error is ArgumentException || error is InvalidCastException)
            {
            }
        }
    }
}
