// Plain stand-in for the game's InputName: the names of the game's bound inputs that the mod reads.
public enum InputName
{
    A,
    Cancel,
    LMB,
    ModifierForThrow,
    RMB,
    Throw,
    ToolMouseButton,
    Use,
    UsePickup,
    buttonclick
}
