// Plain stand-in for the game's UISoundPlayer and UISounds (Assembly-CSharp): plays interface sounds.
using UnityEngine;

public enum UISounds
{
    misc_open,
}

public partial class UISoundPlayer : MonoBehaviour
{
    public static UISoundPlayer instance;
    public UISounds lastSound;

    private void Awake()
    {
        instance = this;
    }

    public void PlayUISound(UISounds sound, float volume, float pitch)
    {
        lastSound = sound;
    }
}
