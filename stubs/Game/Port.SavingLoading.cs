// Plain stand-in for the game's Port (Assembly-CSharp): a harbour; ports lists them all.
using UnityEngine;

public partial class Port : MonoBehaviour
{
    public static Port[] ports;
}
