// Plain stand-in for BepInEx's ConfigDefinition: a setting's section and key, compared by value.
namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public override bool Equals(object obj) => obj is ConfigDefinition other && other.Section == Section && other.Key == Key;

        public override int GetHashCode() => (Section + "\n" + Key).GetHashCode();

        public override string ToString() => Section + "." + Key;
    }
}
