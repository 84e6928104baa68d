// Plain stand-in for the game's HangableItem (Assembly-CSharp): an item that hangs on a hook by a
// joint. Loading does not hang it again (the fault FixHungItemsFalling mends), so it falls; anything
// entering its trigger knocks it off; the joint lets it twist about the vertical while it hangs.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class HangableItem : MonoBehaviour
{
    // Keep the item upright about these axes while it hangs.
    public bool lockX;
    public bool lockZ;

    // Stand-in only: degrees the hook's joint twists the hanging item by in a frame.
    public float twist;

    private Collider currentHook;

    public bool IsHanging()
    {
        return currentHook != null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ConnectJoint(Collider hook)
    {
        currentHook = hook;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DisconnectJoint()
    {
        currentHook = null;
    }

    // An item off its hook falls.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FixedUpdate()
    {
        if (!IsHanging())
        {
            transform.position += Vector3.down * (9.81f * Time.fixedDeltaTime);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnTriggerEnter(Collider other)
    {
        if (IsHanging())
        {
            DisconnectJoint();
        }
    }

    // A hanging item twists with its joint and is held upright about its locked axes.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LateUpdate()
    {
        if (!IsHanging())
        {
            return;
        }
        Vector3 euler = transform.eulerAngles;
        euler.y += twist;
        if (lockX)
        {
            euler.x = 0f;
        }
        if (lockZ)
        {
            euler.z = 0f;
        }
        transform.eulerAngles = euler;
    }
}
