/*
 * Lays out the objects that register for saving during a cut. BeforeCut clears any earlier state
 * and, when the target's sold flag is set, records the cut item, the tool and the support's up
 * direction. OnRegistered then collects every other newly registered saveable as a piece. AfterCut
 * piles the pieces when each has a stove fuel component, or else sets them in a row across the cut
 * item, and it always clears the state. Piling builds a Frame from the cut item's box, assigns
 * columns and layers of Slots, then lifts the pile above any surface found under its bottom layer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZenraVo.Runtime;

// Lays out the pieces a cut makes. Each piece keeps its own size, planks
// end to end and logs side by side, and the tool's size is left out.
internal sealed class CutPieces
{
    /// <summary>
    /// Spacing between pieces set in a row, and the margin kept inside the cut item's footprint
    /// when probing the surface under a pile.
    /// </summary>
    private const float PieceGap = 0.01f;
    /// <summary>
    /// Extra lift above the support surface, so the bottom layer starts clear of it.
    /// </summary>
    private const float GameSpacing = 0.02f;
    /// <summary>
    /// Gap between neighbours in a pile row and between pile columns; it is also counted when
    /// working out how many pieces fit.
    /// </summary>
    private const float PileGap = 0.001f;
    private const float LayerGap = 0.005f;
    private const float PileLift = 0.02f;
    /// <summary>
    /// An item axis whose dot product with world up reaches this value is too steep to spread
    /// pieces along.
    /// </summary>
    private const float MaxLevelAxisSlope = 0.7f;
    /// <summary>
    /// Two axes whose dot products with the piece's length differ by no more than this count as
    /// equally good, and the larger side wins.
    /// </summary>
    private const float SameDirectionTolerance = 0.1f;

    /// <summary>
    /// Filled by OnRegistered between BeforeCut and AfterCut; every reader skips null entries.
    /// </summary>
    private readonly List<Transform> pieces = new();
    /// <summary>
    /// While cutItem is null, OnRegistered collects nothing and AfterCut does nothing.
    /// </summary>
    private ShipItem cutItem, tool;
    /// <summary>
    /// Fixed in BeforeCut, so the frame and the pile layers stay level with the same surface for
    /// the whole cut.
    /// </summary>
    private Vector3 surfaceUp;

    public void BeforeCut(ShipItem cuttingTool, ShipItem target)
    {
        // Drops leftovers from an earlier cut that never reached AfterCut, so they are not mixed
        // into this one.
        LeavePieces();

        tool = cuttingTool;
        // With no target, or one whose sold flag is not set, cutItem stays null and the pieces are
        // left untouched.
        if (target == null || !target.sold) return;

        surfaceUp = SurfaceUp(target);
        cutItem = target;
    }

    // The cut is over, either way.
    public void LeavePieces()
    {
        pieces.Clear();
        cutItem = null;
        tool = null;
    }

    public void OnRegistered(SaveablePrefab prefab)
    {
        if (cutItem == null || prefab == null) return;
        // The cut item and the tool can register during the cut too; both are kept out, and an
        // object that registers twice is only added once.
        if (prefab.gameObject == cutItem.gameObject) return;
        if (tool != null && prefab.gameObject == tool.gameObject) return;
        if (pieces.Contains(prefab.transform)) return;

        pieces.Add(prefab.transform);
    }

    public void AfterCut()
    {
        try
        {
            // Nothing was cut or nothing registered; the finally block still clears the state.
            if (cutItem == null || pieces.Count == 0) return;

            if (AreFirewood()) Pile();
            else Place();
        }
        finally { LeavePieces(); }
    }

    private bool AreFirewood()
    {
        // Null entries count neither for nor against, so a single non-fuel piece is enough to
        // choose Place over Pile.
        foreach (var piece in pieces)
            if (piece != null && piece.GetComponent<ShipItemStoveFuel>() == null) return false;
        return true;
    }

    private void Pile()
    {
        var frame = FrameOf(cutItem.transform, surfaceUp);

        // Turns each piece's local z up the surface and its local y across the pile, which leaves
        // its local x along Along; the random angle then spins it about that axis.
        var upright = Quaternion.LookRotation(frame.Up, frame.Across);

        // A piece without a collider box keeps width 0 and still gets a slot.
        float[] widths = new float[pieces.Count];
        float deepest = 0f, tallest = 0f;
        for (int i = 0; i < pieces.Count; i++)
        {
            var piece = pieces[i];
            if (piece == null) continue;
            piece.rotation = upright * Quaternion.Euler(Random.Range(0f, 360f), 0f, 0f);
            if (!TryGetBox(piece, out var shape)) continue;
            widths[i] = shape.Extent(piece, frame.Across);
            // Columns are spaced by the deepest piece and layers by the tallest, so pieces of
            // mixed sizes share one grid.
            deepest = Mathf.Max(deepest, shape.Extent(piece, frame.Along));
            tallest = Mathf.Max(tallest, shape.Extent(piece, frame.Up));
        }

        var slots = Slots(widths, deepest, frame);
        // Slots come first because SupportRise probes under the bottom-layer positions.
        float rise = SupportRise(frame, slots, deepest);
        foreach (var slot in slots)
        {
            var piece = pieces[slot.Piece];
            if (piece == null) continue;

            // Height of the box center above the frame floor. For example, rise 0, tallest 0.1 and
            // layer 1 give 0.02 + 0.05 + 0.105 = 0.175.
            float floor = rise + GameSpacing + tallest * 0.5f + slot.Layer * (tallest + LayerGap);
            // Offset from the pivot to the box center, subtracted so the box center rather than
            // the pivot lands on the slot.
            var anchorOffset = TryGetBox(piece, out var anchored)
                ? piece.TransformPoint(anchored.Center) - piece.position
                : Vector3.zero;
            piece.position = frame.At(slot.Along, slot.Across, floor) - anchorOffset;
        }
    }

    private static List<Slot> Slots(float[] widths, float length, Frame frame)
    {
        // Number of columns that fit end to end along the item: Fitting(1.0, 0.3, 0.001) is
        // floor(1.001 / 0.301) = 3.
        int rows = Fitting(frame.Length, length, PileGap);
        var columns = Stack(widths, rows, frame.Width);

        var slots = new List<Slot>();
        for (int column = 0; column < columns.Count; column++)
        {
            // Columns are centered on the frame origin, one depth plus PileGap apart: three
            // columns of depth 0.3 sit at -0.301, 0 and 0.301.
            float along = (column - (columns.Count - 1) * 0.5f) * (length + PileGap);
            List<float> below = null;
            int layer = 0;
            for (int wanted = 0; wanted < columns[column].Count;)
            {
                // The bottom layer takes as many pieces as fit the width. Each layer above takes
                // one fewer than the layer below, never fewer than one and never more than remain,
                // giving rows such as 4, 3, 2, 1, 1.
                int size = below == null
                    ? RowSize(widths, columns[column], wanted, frame.Width)
                    : Mathf.Min(Mathf.Max(1, below.Count - 1), columns[column].Count - wanted);
                float[] rowWidths = RowWidths(widths, columns[column], wanted, size);
                // Bottom rows are packed side by side about the center; upper rows sit in the
                // hollows between the pieces beneath.
                var centers = below == null ? SideBySide(rowWidths) : Between(below, rowWidths);

                for (int piece = 0; piece < size; piece++)
                    slots.Add(new Slot(columns[column][wanted + piece], along, centers[piece], layer));

                below = centers;
                wanted += size;
                ++layer;
            }
        }

        return slots;
    }

    private float SupportRise(Frame frame, List<Slot> slots, float length)
    {
        // Probe points are clamped to stay PieceGap inside the cut item's footprint.
        float halfLength = Mathf.Max(0f, frame.Length * 0.5f - PieceGap);
        float halfWidth = Mathf.Max(0f, frame.Width * 0.5f - PieceGap);
        float rise = 0f;

        foreach (var slot in slots)
        {
            if (slot.Layer > 0) continue;
            // Probes both ends and the middle of each bottom-layer piece.
            foreach (float end in new[] { -0.5f, 0f, 0.5f })
            {
                float along = Mathf.Clamp(slot.Along + end * length, -halfLength, halfLength);
                float across = Mathf.Clamp(slot.Across, -halfWidth, halfWidth);
                // Rays start 0.05 above the cut item's lowest collider surface at that spot, or
                // 0.05 above the floor when no collider is hit there.
                float start = 0.05f + (TryGetLowestCollider(cutItem.transform, frame.At(along, across, frame.Bottom),
                    frame.Up, frame.Height, out var bottom) ? frame.RiseOf(bottom) : 0f);
                // A probe that starts no higher than the rise found so far cannot raise it.
                if (start <= rise) continue;

                // Casts only down to the current rise, skipping triggers and layer 2, Unity's
                // built-in Ignore Raycast layer; the highest hit not owned by the cut becomes the
                // new rise.
                foreach (var hit in Physics.RaycastAll(new Ray(frame.At(along, across, start), -frame.Up),
                    start - rise, ~(1 << 2), QueryTriggerInteraction.Ignore))
                {
                    float surface = frame.RiseOf(hit.point);
                    if (surface > rise && !IsOwnCollider(hit.collider)) rise = surface;
                }
            }
        }
        // Height above the frame floor of the highest foreign surface under the bottom layer,
        // never below 0.
        return rise;
    }

    private bool IsOwnCollider(Collider collider)
    {
        // A collider counts as the cut's own when it lies under the cut item, under its
        // rigidbody's object, under any piece, or under a CharacterController.
        var mover = collider.transform;
        var body = cutItem.itemRigidbodyC;
        if (mover.IsChildOf(cutItem.transform) ||
            body != null && mover.IsChildOf(body.transform) ||
            collider.GetComponentInParent<CharacterController>() != null) return true;

        foreach (var piece in pieces)
            if (piece != null && mover.IsChildOf(piece)) return true;
        return false;
    }

    private static List<List<int>> Stack(float[] widths, int columns, float room)
    {
        var logs = new List<List<int>>();
        var order = new List<int>();
        for (int piece = 0; piece < widths.Length; piece++) order.Add(piece);

        int start = 0;
        // Opening rows are made until the column count is reached; if the pieces run out first,
        // there are fewer columns.
        while (start < order.Count && logs.Count < columns)
        {
            int row = RowSize(widths, order, start, room);
            logs.Add(order.GetRange(start, row));
            start += row;
        }
        // Leftover pieces are dealt round-robin from the first column. Widths of 0.1, room 0.25, 2
        // columns and 7 pieces give [0,1,4,6] and [2,3,5].
        for (int left = 0; start < order.Count; ++start, left = (left + 1) % logs.Count)
            logs[left].Add(order[start]);

        return logs;
    }

    private static int RowSize(float[] widths, List<int> order, int start, float room)
    {
        float wide = 0f;
        int size = 0;
        for (; start + size < order.Count; size++)
        {
            float wider = wide + widths[order[start + size]] + (size > 0 ? PileGap : 0f);
            // The first piece always goes in, even when it is wider than room, so a row is never
            // empty. With widths of 0.1 in room 0.25 the running total is 0.1, then 0.201, then
            // 0.302, which stops at 2.
            if (size > 0 && wider > room) break;
            wide = wider;
        }
        return Mathf.Max(1, size);
    }

    private static float[] RowWidths(float[] widths, List<int> order, int start, int count)
    {
        var rowWidths = new float[count];
        for (int piece = 0; piece < count; piece++)
            rowWidths[piece] = widths[order[start + piece]];
        return rowWidths;
    }

    private static List<float> SideBySide(float[] rowWidths)
    {
        // Full row span: every width plus one PileGap between each pair of neighbours, so the row
        // is centered on 0.
        float wanted = PileGap * (rowWidths.Length - 1);
        foreach (float wide in rowWidths) wanted += wide;

        var centers = new List<float>();
        float start = -wanted * 0.5f;
        foreach (float wide in rowWidths)
        {
            centers.Add(start + wide * 0.5f);
            start += wide + PileGap;
        }
        return centers;
    }

    private static List<float> Between(List<float> below, float[] rowWidths)
    {
        var gaps = new List<float>();
        // Midpoints between neighbouring centers below are the hollows a piece can rest in.
        for (int left = 0; left + 1 < below.Count; left++) gaps.Add((below[left] + below[left + 1]) * 0.5f);
        // Above a single piece, the next one goes straight on top.
        if (gaps.Count == 0) gaps.Add(below[0]);

        // Takes the middle hollows; a row never holds more pieces than there are hollows, so the
        // range stays inside the list.
        var centers = gaps.GetRange((gaps.Count - rowWidths.Length) / 2, rowWidths.Length);
        MoveApart(centers, rowWidths);
        return centers;
    }

    // The middle log keeps its place; the span moves both ways, so the pile
    // stays square with the logs it stands on.
    private static void MoveApart(List<float> centers, float[] rowWidths)
    {
        int middle = centers.Count / 2;
        int left = middle - 1;
        if (centers.Count % 2 == 0)
        {
            // For example, centers at -0.05 and 0.05 with widths of 0.12 need 0.12 between them, a
            // shortfall of 0.02, so they move to -0.06 and 0.06.
            float shortfall = Touching(rowWidths, middle - 1) - (centers[middle] - centers[middle - 1]);
            if (shortfall > 0f)
            {
                centers[middle - 1] -= shortfall * 0.5f;
                centers[middle] += shortfall * 0.5f;
            }
            left = middle - 2;
        }

        // Centers are only pushed outwards until they stop overlapping their inner neighbour;
        // spacing that is already wider is kept.
        for (int right = middle + 1; right < centers.Count; right++)
            centers[right] = Mathf.Max(centers[right], centers[right - 1] + Touching(rowWidths, right - 1));
        for (int right = left; right >= 0; right--)
            centers[right] = Mathf.Min(centers[right], centers[right + 1] - Touching(rowWidths, right));
    }

    /// <summary>
    /// Center distance at which two neighbours just touch, without PileGap.
    /// </summary>
    private static float Touching(float[] rowWidths, int left) =>
        (rowWidths[left] + rowWidths[left + 1]) * 0.5f;

    private static Frame FrameOf(Transform item, Vector3 up)
    {
        // Prefers the box around the visible meshes and falls back to the item's own collider box;
        // with neither, the frame has zero size at the item's position.
        bool sized = TryGetShapeBox(item, out var shape) || TryGetBox(item, out shape);
        var along = LongestLevelDirection(item, up, sized ? shape.Size : Vector3.one);
        var across = Vector3.Cross(up, along);
        var anchor = sized ? item.TransformPoint(shape.Center) : item.position;
        float height = sized ? shape.Extent(item, up) : 0f;

        var bottom = anchor - up * (height * 0.5f);
        // The floor is the lowest collider surface straight below the box center, so the frame
        // stands on the item's physical bottom.
        if (!TryGetLowestCollider(item, bottom, up, height, out var floor)) floor = bottom;

        // Bottom is the drawn box bottom's height over that floor; it is negative when the
        // collider surface lies above it.
        return new Frame(floor, along, across, up,
            sized ? shape.Extent(item, along) : 0f,
            sized ? shape.Extent(item, across) : 0f,
            height, Vector3.Dot(bottom - floor, up));
    }

    private static bool TryGetShapeBox(Transform transform, out Box box)
    {
        // lowest collects the smallest corner coordinates and highest the largest, in the item's
        // local space, over the meshes of all enabled renderers.
        var lowest = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        var highest = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        bool found = false;
        foreach (var mesh in transform.GetComponentsInChildren<MeshFilter>())
        {
            var source = mesh.GetComponent<Renderer>();
            if (mesh.sharedMesh == null || source == null || !source.enabled) continue;
            var bounds = mesh.sharedMesh.bounds;
            for (int corner = 0; corner < 8; corner++)
            {
                var local = bounds.center + Vector3.Scale(bounds.extents,
                    new Vector3((corner & 1) == 0 ? -1f : 1f, (corner & 2) == 0 ? -1f : 1f,
                        (corner & 4) == 0 ? -1f : 1f));
                // Corners are brought into the item's local space, so child meshes with their own
                // transforms add up to one box.
                var point = transform.InverseTransformPoint(mesh.transform.TransformPoint(local));
                lowest = Vector3.Min(lowest, point);
                highest = Vector3.Max(highest, point);
                found = true;
            }
        }
        if (!found) { box = default; return false; }

        // lossyScale turns the local size into world size, and Abs undoes mirrored scales.
        var scaled = Vector3.Scale(highest - lowest, transform.lossyScale);
        var size = new Vector3(Mathf.Abs(scaled.x), Mathf.Abs(scaled.y), Mathf.Abs(scaled.z));
        box = new Box((lowest + highest) * 0.5f, size);
        return true;
    }

    private static bool TryGetLowestCollider(Transform item, Vector3 bottom, Vector3 up,
        float height, out Vector3 point)
    {
        // The ray starts 0.05 below bottom and runs height + 0.1, covering the whole box; the
        // nearest hit is the lowest collider surface on that line.
        var ray = new Ray(bottom - up * 0.05f, up);
        float distance = float.MaxValue;
        point = bottom;
        foreach (var collider in item.GetComponentsInChildren<Collider>())
            if (collider.enabled && collider.Raycast(ray, out var hit, height + 0.1f) &&
                hit.distance < distance) { distance = hit.distance; point = hit.point; }
        return distance < float.MaxValue;
    }

    private static int Fitting(float room, float pieceSize, float gap)
    {
        if (pieceSize <= 0f) return 1;
        // n pieces and n - 1 gaps fit when n <= (room + gap) / (pieceSize + gap); the result is at
        // least 1, even when one piece does not fit.
        return Mathf.Max(1, Mathf.FloorToInt((room + gap) / (pieceSize + gap)));
    }

    private static Vector3 SurfaceUp(ShipItem item)
    {
        var boat = item.currentActualBoat != null ? item.currentActualBoat.parent : null;
        // The boat's tilt is followed only within 45 degrees of world up.
        return boat != null && Vector3.Angle(boat.up, Vector3.up) < 45f ? boat.up : Vector3.up;
    }

    // Its longest side level with the water.
    private static Vector3 LongestLevelDirection(Transform item, Vector3 up, Vector3 size)
    {
        var axes = new[] { item.right, item.up, item.forward };
        var along = Vector3.ProjectOnPlane(Vector3.forward, up).normalized;
        float widest = 0f;
        for (int axis = 0; axis < 3; axis++)
        {
            var level = Vector3.ProjectOnPlane(axes[axis], up);
            // How long this side looks on the level plane: a side tilted 60 degrees out of that
            // plane keeps half its size.
            float span = size[axis] * level.magnitude;
            if (level.sqrMagnitude <= 0.0001f || span <= widest) continue;
            along = level.normalized;
            widest = span;
        }
        return along;
    }

    private void Place()
    {
        // The first piece with a collider box decides which way the pieces are spread.
        var template = FirstWithBox();
        var shape = ShapeOf(cutItem, template);

        float widest = 0f, tallest = 0f;
        foreach (var piece in pieces)
        {
            if (piece == null || !TryGetBox(piece, out var box)) continue;
            // Every piece steps by the widest piece's extent, so the row spacing is even.
            widest = Mathf.Max(widest, box.Extent(piece, shape.Axis));
            tallest = Mathf.Max(tallest, box.Extent(piece, Vector3.up) * 0.5f);
        }
        float step = widest > 0f ? widest + PieceGap : 0.02f;
        // Raised by however much the tallest half height exceeds the cut item's, so no piece's box
        // reaches below the cut item's box bottom.
        var top = shape.Center + Vector3.up * Mathf.Max(0f, tallest - shape.HalfHeight);

        for (int i = 0; i < pieces.Count; i++)
        {
            var piece = pieces[i];
            if (piece == null) continue;
            // Centered on the cut item: 3 pieces with a step of 0.31 go to -0.31, 0 and 0.31 along
            // the axis.
            var wanted = top + shape.Axis * ((i - (pieces.Count - 1) * 0.5f) * step);
            var anchorOffset = TryGetBox(piece, out var anchored)
                ? piece.TransformPoint(anchored.Center) - piece.position : Vector3.zero;
            piece.position = wanted - anchorOffset;
        }
    }

    private Transform FirstWithBox()
    {
        foreach (var piece in pieces)
            if (piece != null && TryGetBox(piece, out _)) return piece;
        return null;
    }

    private static Shape ShapeOf(ShipItem item, Transform template)
    {
        var transform = item.transform;
        if (!TryGetBox(transform, out var box))
            return new Shape(transform.position, transform.right, 0f);

        var directions = new[] { transform.right, transform.up, transform.forward };
        int axis = SpreadAxis(box.Size, directions, PieceLength(template));
        return new Shape(transform.TransformPoint(box.Center), directions[axis],
            box.Extent(transform, Vector3.up) * 0.5f);
    }

    private static int SpreadAxis(Vector3 size, Vector3[] directions, Vector3 pieceLength)
    {
        int widest = 0;
        int best = -1;
        float bestDot = float.MaxValue;
        for (int axis = 0; axis < 3; axis++)
        {
            if (size[axis] > size[widest]) widest = axis;
            // Steep axes are never chosen while a level one exists; widest is the fallback when
            // none is level.
            if (Mathf.Abs(Vector3.Dot(directions[axis], Vector3.up)) >= MaxLevelAxisSlope) continue;
            // Prefers the axis most nearly at right angles to the piece's length. Without a
            // template, pieceLength is zero, every dot is 0, and the largest level side is taken.
            float dot = Mathf.Abs(Vector3.Dot(directions[axis], pieceLength.normalized));
            // For example, dots of 0.05 and 0.12 lie within 0.1, so the larger side wins; 0.05
            // against 0.3 is nearer on its own.
            bool nearer = dot < bestDot - SameDirectionTolerance;
            bool sameButLarger = best >= 0 && Mathf.Abs(dot - bestDot) <= SameDirectionTolerance &&
                                 size[axis] > size[best];
            if (best < 0 || nearer || sameButLarger) { best = axis; bestDot = dot; }
        }
        return best >= 0 ? best : widest;
    }

    private static Vector3 PieceLength(Transform piece)
    {
        if (piece == null || !TryGetBox(piece, out var box)) return Vector3.zero;
        var size = box.Size;
        // Ties go to x before y, and y before z.
        int axis = size.x >= size.y && size.x >= size.z ? 0 : size.y >= size.z ? 1 : 2;
        return axis == 0 ? piece.right : axis == 1 ? piece.up : piece.forward;
    }

    private static bool TryGetBox(Transform transform, out Box box)
    {
        Vector3 center, size;
        // Reads only colliders on this object, not its children, in the order box, capsule, mesh.
        var collider = transform.GetComponent<BoxCollider>();
        var capsule = transform.GetComponent<CapsuleCollider>();
        var mesh = transform.GetComponent<MeshCollider>();
        if (collider != null) { center = collider.center; size = collider.size; }
        else if (capsule != null)
        {
            center = capsule.center;
            size = Vector3.one * capsule.radius * 2f;
            // A capsule is its diameter wide on the other two axes and its height long on its own
            // axis, never shorter than the diameter.
            size[capsule.direction] = Mathf.Max(capsule.height, capsule.radius * 2f);
        }
        else if (mesh != null && mesh.sharedMesh != null)
        {
            center = mesh.sharedMesh.bounds.center;
            size = mesh.sharedMesh.bounds.size;
        }
        else { box = default; return false; }

        var scaled = Vector3.Scale(size, transform.lossyScale);
        box = new Box(center, new Vector3(Mathf.Abs(scaled.x), Mathf.Abs(scaled.y), Mathf.Abs(scaled.z)));
        return true;
    }

    private struct Frame
    {
        /// <summary>
        /// Floor is the origin and Along, Across and Up are the axes; Length, Width and Height are
        /// the cut item's extents along them.
        /// </summary>
        public readonly Vector3 Floor, Along, Across, Up;
        public readonly float Length, Width, Height, Bottom;

        public Frame(Vector3 floor, Vector3 along, Vector3 across, Vector3 up,
            float length, float width, float height, float bottom)
        { Floor = floor; Along = along; Across = across; Up = up; Length = length; Width = width; Height = height; Bottom = bottom; }

        /// <summary>
        /// Turns frame coordinates into a world point; RiseOf gives back the rise part for any
        /// point.
        /// </summary>
        public Vector3 At(float along, float across, float rise) =>
            Floor + Along * along + Across * across + Up * rise;

        public float RiseOf(Vector3 point) => Vector3.Dot(point - Floor, Up);
    }

    private readonly struct Slot
    {
        /// <summary>
        /// Piece indexes into pieces; Layer 0 rests on the support.
        /// </summary>
        public readonly int Piece, Layer;
        public readonly float Along, Across;

        public Slot(int piece, float along, float across, int layer)
        { Piece = piece; Along = along; Across = across; Layer = layer; }
    }

    private readonly struct Box
    {
        public readonly Vector3 Center, Size;

        public Box(Vector3 center, Vector3 size) { Center = center; Size = size; }

        /// <summary>
        /// Length of the box's shadow on a unit direction: size (2, 1, 0.5) along transform.right
        /// gives 2, and halfway between right and up it gives 0.707 * 2 + 0.707 * 1 = 2.12.
        /// </summary>
        public float Extent(Transform transform, Vector3 direction) =>
            Mathf.Abs(Vector3.Dot(direction, transform.right)) * Size.x +
            Mathf.Abs(Vector3.Dot(direction, transform.up)) * Size.y +
            Mathf.Abs(Vector3.Dot(direction, transform.forward)) * Size.z;
    }

    private readonly struct Shape
    {
        public readonly Vector3 Center, Axis;
        public readonly float HalfHeight;

        public Shape(Vector3 center, Vector3 axis, float halfHeight)
        { Center = center; Axis = axis; HalfHeight = halfHeight; }
    }
}
