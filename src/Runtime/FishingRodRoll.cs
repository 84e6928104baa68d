/*
 * OnAwake finds the rod's skinned-mesh root bone, the first bone hanging off it and the line
 * attachment point, and stores them with the rotator's starting local position in a RodPose keyed
 * by the fish. AfterUpdate is given the rotator's rotation from before this frame's update and its
 * rest rotation. It looks the pose up and either eases the position back to rest or writes a
 * rolled rotation and then a position that keeps the butt in place. RodPose carries the last roll
 * angle and the rolling and moved flags from frame to frame. A fish with no stored pose, because
 * OnAwake never ran or found no bones, is left untouched.
 */
using System.Runtime.CompilerServices;
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    // While a fish is hooked and the rod isn't held, this rolls the rod's
    // rotator about the rod's own axis so that its bend points toward the
    // bobber, and keeps the butt where it was. Once the fish is gone or the
    // rod is picked up, the rotator eases back to its rest position.
    internal static class FishingRodRoll
    {
        // How fast a change of aim eases the roll.
        private const float EaseSpeed = 4f;

        /// <summary>
        /// Smallest length, in the rotator parent's units, that the bend and the bobber direction
        /// may have once flattened off the rod axis. The two values are compared squared (0.0004),
        /// and below that length the signed angle between them is too unstable to use.
        /// </summary>
        private const float MinOffAxis = 0.02f;

        // How close to rest the easing position has to be before it snaps
        // there.
        private const float RestTolerance = 0.001f;

        /// <summary>
        /// Accessor to the rod's "anim" field, bound once by name and type. It is null when the
        /// field is missing or has another type.
        /// </summary>
        private static readonly AccessTools.FieldRef<ShipItemFishingRod, Animator> Model =
            Find<ShipItemFishingRod, Animator>("anim");

        /// <summary>
        /// The line attachment transform. OnAwake stores it as the rod's tip, which sets the
        /// direction of the bend.
        /// </summary>
        private static readonly AccessTools.FieldRef<ShipItemFishingRod, Transform> LineAttachment =
            Find<ShipItemFishingRod, Transform>("ropeAtt");

        // Weakly keyed, so a destroyed fish component leaves nothing here.
        private readonly static ConditionalWeakTable<FishingRodFish, RodPose> Poses =
            new ConditionalWeakTable<FishingRodFish, RodPose>();

        /// <summary>
        /// Makes the missing-bones warning appear once, not once for every rod that wakes without
        /// them.
        /// </summary>
        private static bool warnedNoModel;

        /// <summary>
        /// OnAwake calls both accessors without checking them, so this must be true before OnAwake
        /// is called.
        /// </summary>
        public static bool IsSupported => Model != null && LineAttachment != null;

        public static void OnAwake(FishingRodFish fish, Transform rotator, ShipItemFishingRod rod)
        {
            // Each step depends on the one before it, so any missing piece leaves joint null and
            // takes the early return below.
            var model = Model(rod);
            var skin = model != null ? model.GetComponentInChildren<SkinnedMeshRenderer>(true) : null;
            var butt = skin != null ? skin.rootBone : null;
            var joint = butt != null ? ChildBone(skin, butt) : null;
            var eye = LineAttachment(rod);
            if (joint == null || eye == null)
            {
                if (!warnedNoModel)
                {
                    warnedNoModel = true;
                    Plugin.Log.LogWarning("Could not find the fishing rod's bones - the game may have updated. " +
                        "Fishing rods that aren't held may still turn out of place when a fish bites.");
                }
                return;
            }

            // ConditionalWeakTable.Add throws on a key that is already present. Removing first
            // lets a second awake for the same fish replace its pose.
            Poses.Remove(fish);
            Poses.Add(fish, new RodPose(rotator.localPosition, model.transform, butt, joint, eye));
        }

        public static void AfterUpdate(FishingRodFish fish, Transform rotator, ShipItemFishingRod rod,
            Transform bobber, Quaternion restRotation, Quaternion rotationBefore)
        {
            RodPose pose;
            if (!Poses.TryGetValue(fish, out pose)) return;

            // Turning the option off also takes the resting path, so an already rolled rod eases
            // back instead of staying rolled.
            var resting = fish.fishDead || fish.currentFish == null || rod.held != null
                || !FixGuard.IsOn(ModConfig.FixFishingRodsTurning);
            if (resting)
            {
                pose.Rolling = false;
                EaseBack(rotator, pose);
                return;
            }

            // Whatever moved the rotator since the last frame is carried
            // over on top of the kept position.
            var drift = rotator.localPosition - (pose.Moved ? pose.LastPosition : pose.RestPosition);

            // The first rolling frame snaps to the target. Later frames blend from the pre-update
            // rotation by deltaTime × 4, which at 60 fps is about 0.067, so each frame covers
            // roughly 7% of the remaining angle.
            var target = RolledRotation(rotator, bobber.position, restRotation, pose);
            rotator.localRotation = pose.Rolling
                ? Quaternion.Lerp(rotationBefore, target, Time.deltaTime * EaseSpeed)
                : target;
            pose.Rolling = true;

            // Rolling about the rod's own axis would swing the butt; placing
            // the rotator so the butt stays where it is at rest keeps it still.
            var keptPosition = ButtKeptPosition(rotator, restRotation, pose);
            // If nothing else moved the rotator since the last frame, drift is zero and the
            // rotator sits exactly at the kept position.
            rotator.localPosition = keptPosition + drift;
            // The kept position is stored without the drift, so an offset the game keeps applying
            // is measured afresh each frame instead of piling up.
            pose.LastPosition = keptPosition;
            pose.Moved = true;
        }

        // Eases the rotator's position back to rest and snaps it there once
        // it's close enough.
        private static void EaseBack(Transform rotator, RodPose pose)
        {
            // A rotator this code never moved keeps whatever position the game gives it.
            if (!pose.Moved) return;
            // Lerping a fixed fraction each frame approaches rest exponentially and never reaches
            // it. The snap at 0.001 units ends the easing and clears Moved, and the squared
            // compare avoids a square root.
            var moved = Vector3.Lerp(rotator.localPosition, pose.RestPosition, Time.deltaTime * EaseSpeed);
            if ((moved - pose.RestPosition).sqrMagnitude <= RestTolerance * RestTolerance)
            {
                moved = pose.RestPosition;
                pose.Moved = false;
            }
            rotator.localPosition = moved;
            pose.LastPosition = moved;
        }

        // The first bone of the rod's skinned mesh that hangs directly off
        // the root bone.
        private static Transform ChildBone(SkinnedMeshRenderer skin, Transform butt)
        {
            // When several bones hang off the root, the order of skin.bones decides which one is
            // taken.
            foreach (var bone in skin.bones)
            {
                if (bone != null && bone.parent == butt) return bone;
            }
            return null;
        }

        // The rest rotation rolled about the rod's butt-to-joint axis so that
        // the rod's bend points toward the bobber. The last roll is kept
        // while either direction lies too close to the axis to measure.
        private static Quaternion RolledRotation(Transform rotator, Vector3 bobber, Quaternion restRotation, RodPose pose)
        {
            var model = pose.Model;
            // Butt, joint and tip are measured in the model's local space, so the axis and bend
            // don't depend on how the rotator is currently turned.
            var butt = model.InverseTransformPoint(pose.Butt.position);
            var axis = model.InverseTransformPoint(pose.Joint.position) - butt;
            var bend = Vector3.ProjectOnPlane(model.InverseTransformPoint(pose.Tip.position) - butt, axis);

            // From the model's space to the rotator's parent space, with the
            // rotator at rest.
            var stillMatrix = Matrix4x4.TRS(pose.RestPosition, restRotation, rotator.localScale)
                * rotator.worldToLocalMatrix * model.localToWorldMatrix;
            // stillMatrix maps model space to world, then into the rotator's current local space,
            // then out to the parent as if the rotator sat at its rest pose. Because of this, the
            // roll written last frame doesn't feed back into this frame's measurement.
            var axisDirection = stillMatrix.MultiplyVector(axis).normalized;
            var buttInParent = stillMatrix.MultiplyPoint3x4(butt);
            // The bend is flattened again after mapping, because a non-uniform scale can tilt it
            // off the plane perpendicular to the axis.
            var bendDirection = Vector3.ProjectOnPlane(stillMatrix.MultiplyVector(bend), axisDirection);

            // The bobber is measured from the butt's rest position in parent space and flattened
            // the same way, so both directions lie in one plane about the axis.
            var aimDirection = Vector3.ProjectOnPlane(
                rotator.parent.InverseTransformPoint(bobber) - buttInParent, axisDirection);
            const float MinMagnitudeSquared = MinOffAxis * MinOffAxis;

            if (bendDirection.sqrMagnitude >= MinMagnitudeSquared
                && aimDirection.sqrMagnitude >= MinMagnitudeSquared)
            {
                // SignedAngle gives −180 to 180 degrees about the axis. The value is kept in the
                // pose and reused on frames where either direction is too short.
                pose.Roll = Vector3.SignedAngle(bendDirection, aimDirection, axisDirection);
            }
            // Multiplying on the left applies the roll in parent space after the rest rotation,
            // turning the rod about its own axis as that axis sits at rest.
            return Quaternion.AngleAxis(pose.Roll, axisDirection) * restRotation;
        }

        // The rest position placed so the rolled pose keeps the butt still.
        private static Vector3 ButtKeptPosition(Transform rotator, Quaternion restRotation, RodPose pose)
        {
            // This is the butt's offset from the rotator's pivot in local units, scaled to the
            // parent's units but not yet rotated.
            var buttInRotator = Vector3.Scale(rotator.localScale, rotator.InverseTransformPoint(pose.Butt.position));
            // The position cancels the difference between rotating the butt offset by the rest
            // rotation and by the current one. When localRotation equals restRotation, the two
            // terms cancel and the result is RestPosition itself.
            return pose.RestPosition + restRotation * buttInRotator - rotator.localRotation * buttInRotator;
        }

        /// <summary>
        /// This returns null rather than throwing when the field is missing or has a different
        /// type.
        /// </summary>
        private static AccessTools.FieldRef<TObject, TField> Find<TObject, TField>(string name)
        {
            var field = AccessTools.Field(typeof(TObject), name);
            return field != null && field.FieldType == typeof(TField)
                ? AccessTools.FieldRefAccess<TObject, TField>(field) : null;
        }

        /// <summary>
        /// Per-fish state. The transforms are fixed at awake, and the remaining fields change every
        /// frame.
        /// </summary>
        private sealed class RodPose
        {
            public readonly Vector3 RestPosition;
            public readonly Transform Model;
            public readonly Transform Butt;
            public readonly Transform Joint;
            public readonly Transform Tip;
            /// <summary>
            /// Roll about the rod axis in degrees, kept across frames.
            /// </summary>
            public float Roll;
            /// <summary>
            /// False until the first rolling frame after rest, so that frame snaps to the target
            /// instead of easing.
            /// </summary>
            public bool Rolling;
            /// <summary>
            /// True while the rotator's position differs from RestPosition. AfterUpdate sets it,
            /// and EaseBack clears it only on the snap.
            /// </summary>
            public bool Moved;
            /// <summary>
            /// The position this code wrote last frame. AfterUpdate measures drift from it while
            /// Moved is set.
            /// </summary>
            public Vector3 LastPosition;

            public RodPose(Vector3 restPosition, Transform model, Transform butt, Transform joint, Transform tip)
            {
                RestPosition = restPosition;
                Model = model;
                Butt = butt;
                Joint = joint;
                Tip = tip;
            }
        }
    }
}
