// Plain stand-in for the game's GoPointer (Assembly-CSharp): the hand's hold. LateUpdate places a
// held big item from the private big hold (bigItemLocalPos, pushed out of colliders into
// decolLocalPos, turned by bigItemLocalRot and the item's heldRotationOffset about its pivot); a
// small item goes to the small hold, and the big hold follows it there.
using UnityEngine;

public partial class GoPointer : MonoBehaviour
{
    public static readonly Vector3 BigHoldPos = new Vector3(0f, -0.5f, 1.5f);
    public static readonly Vector3 SmallHoldPos = new Vector3(0.3f, -0.3f, 0.6f);

    public LookUI lookUI;
    private Vector3 bigItemLocalPos;
    private Vector3 decolLocalPos;
    private Quaternion bigItemLocalRot;

    private void PlaceHeldItem()
    {
        if (heldItem == null)
        {
            return;
        }
        Transform item = heldItem.transform;
        Quaternion turn = Quaternion.AngleAxis(heldItem.heldRotationOffset, Vector3.right);
        if (heldItem.big)
        {
            Vector3 push = heldItem.colChecker != null ? heldItem.colChecker.GetDecollision() : Vector3.zero;
            decolLocalPos = bigItemLocalPos + transform.InverseTransformVector(push);
            item.position = transform.TransformPoint(decolLocalPos);
            item.rotation = transform.rotation * turn * bigItemLocalRot;
            if (lookUI != null)
            {
                lookUI.ShowHoldText(heldItem);
            }
        }
        else
        {
            bigItemLocalPos = SmallHoldPos;
            decolLocalPos = SmallHoldPos;
            bigItemLocalRot = Quaternion.identity;
            item.position = transform.TransformPoint(SmallHoldPos);
            item.rotation = transform.rotation * turn;
        }
    }
}
