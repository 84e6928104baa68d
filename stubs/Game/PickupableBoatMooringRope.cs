// Stands in for the game's PickupableBoatMooringRope (Assembly-CSharp), the end of a boat's mooring line.
// A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class PickupableBoatMooringRope : MonoBehaviour
{
	public float currentRopeLengthSquared;

	private SpringJoint mooredToSpring;
	private bool wasKinematic;
	private Transform initialParent;
	private Vector3 initialLocalPosition;
	private Rigidbody boatRigidbody;

	// The line starts aboard, under its boat.
	private void Awake()
	{
		initialParent = transform.parent;
		initialLocalPosition = transform.localPosition;
		boatRigidbody = GetComponentInParent<Rigidbody>();
	}

	public Rigidbody GetBoatRigidbody()
	{
		return boatRigidbody;
	}

	public bool IsMoored()
	{
		return mooredToSpring != null;
	}

	// Ties the line to the cleat's spring, puts its end on the cleat and makes the current distance its length.
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void MoorTo(GPButtonDockMooring cleat)
	{
		if (cleat.spring == null)
		{
			cleat.spring = cleat.GetComponent<SpringJoint>();
		}
		mooredToSpring = cleat.spring;
		mooredToSpring.connectedBody = boatRigidbody;
		transform.parent = cleat.transform;
		transform.position = cleat.transform.position;
		currentRopeLengthSquared = GetCurrentDistanceSquared();
		mooredToSpring.maxDistance = Mathf.Sqrt(currentRopeLengthSquared);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ChangeRopeLength(float change)
	{
		if (mooredToSpring == null)
		{
			return;
		}
		mooredToSpring.maxDistance = Mathf.Max(0f, mooredToSpring.maxDistance + change);
		currentRopeLengthSquared = mooredToSpring.maxDistance * mooredToSpring.maxDistance;
	}

	public void ResetRopePos()
	{
		transform.localPosition = initialLocalPosition;
	}

	private float GetCurrentDistanceSquared()
	{
		Vector3 apart = transform.position - boatRigidbody.transform.position;
		return apart.x * apart.x + apart.y * apart.y + apart.z * apart.z;
	}

	// While the boat sleeps (kinematic) the line notes it; on the first awake frame after, it takes the
	// current distance as its length again, losing the length it had.
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void Update()
	{
		if (boatRigidbody == null)
		{
			return;
		}
		if (boatRigidbody.isKinematic)
		{
			wasKinematic = true;
			return;
		}
		if (wasKinematic)
		{
			wasKinematic = false;
			if (mooredToSpring != null)
			{
				currentRopeLengthSquared = GetCurrentDistanceSquared();
				mooredToSpring.maxDistance = Mathf.Sqrt(currentRopeLengthSquared);
			}
		}
	}
}
