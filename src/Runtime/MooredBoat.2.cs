using System.Collections;
using UnityEngine;

namespace ZenraVo.Runtime
{
    /// <summary>
    /// Put on a boat once one of its mooring lines is tied; re-attaches the boat's mooring
    /// springs the frame after it is enabled.
    /// </summary>
    internal sealed class MooredBoat : MonoBehaviour
    {
        private BoatMooringRopes boatLines;

        /// <summary>
        /// Adds the component to a boat that does not have it yet.
        /// </summary>
        public static void AttachTo(BoatMooringRopes boatLines)
        {
            if (boatLines.GetComponent<MooredBoat>() == null)
            {
                boatLines.gameObject.AddComponent<MooredBoat>().boatLines = boatLines;
            }
        }

        private void OnEnable()
        {
            StartCoroutine(AttachSpringsNextFrame());
        }

        private IEnumerator AttachSpringsNextFrame()
        {
            yield return null;
            MooringRetie.AttachSprings(boatLines);
        }
    }
}
