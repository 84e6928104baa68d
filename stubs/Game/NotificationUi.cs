// Plain stand-in for the game's NotificationUi (Assembly-CSharp): shows one notification text for a
// number of seconds on the TextMesh below it.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class NotificationUi : MonoBehaviour
{
    public static NotificationUi instance;
    private TextMesh text;
    private float timer;

    private void Awake()
    {
        instance = this;
        text = GetComponentInChildren<TextMesh>(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowNotification(string notification, float seconds)
    {
        text.text = notification;
        timer = seconds;
    }

    private void Update()
    {
        if (timer <= 0f)
        {
            return;
        }
        timer -= Time.unscaledDeltaTime;
        if (timer <= 0f)
        {
            text.text = string.Empty;
        }
    }
}
