// Plain stand-in for the game's StartMenuButton (Assembly-CSharp): a button of the start menu.
using UnityEngine;

public partial class StartMenuButton : GoPointerButton
{
}
