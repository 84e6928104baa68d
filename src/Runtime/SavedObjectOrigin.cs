/*
 * What ModOrigins notes about a saved object: whether it is a boat, its name, the mod that added it
 * and the save index of the boat it is on (0 for none). Two notes are equal when all four are.
 */
namespace ZenraVo.Runtime
{
    internal sealed class SavedObjectOrigin
    {
        public SavedObjectOrigin(bool isBoat, string name, string mod, int ownerBoat)
        {
            IsBoat = isBoat;
            Name = name;
            Mod = mod;
            OwnerBoat = ownerBoat;
        }

        public bool IsBoat { get; }

        public string Name { get; }

        public string Mod { get; }

        public int OwnerBoat { get; }

        public override bool Equals(object obj)
        {
            return obj is SavedObjectOrigin other && IsBoat == other.IsBoat && Name == other.Name
                && Mod == other.Mod && OwnerBoat == other.OwnerBoat;
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode() ^ OwnerBoat;
        }
    }
}
