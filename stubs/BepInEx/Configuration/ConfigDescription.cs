// Plain stand-in for BepInEx's ConfigDescription: the text written above a setting in the file.
namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public ConfigDescription(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }
}
