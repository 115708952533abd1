/*
 * Holds a tile's position on the doubled grid, its quarter-turn count and its mirror flag, and
 * gives them value semantics: equality, hashing and the operators compare all three fields. Pivot
 * reads the position's parity to tell whether the placement sits on a cell center, a cell edge or
 * a cell corner.
 */
using System;
using UnityEngine;

namespace React.Tiles
{
    [Serializable]
    public class GridPlacement
    {
        [SerializeField]
        private Point3 _gridPosition;
        public Point3 GridPosition
        {
            get { return _gridPosition; }
        }

        [SerializeField]
        private int _rotateTimes;
        public int RotateTimes
        {
            get { return _rotateTimes; }
        }

        [SerializeField]
        private bool _isFlipped;
        public bool IsFlipped
        {
            get { return _isFlipped; }
        }

        public AllowedGridPlacement Pivot
        {
            get
            {
                // Both coordinates even means a cell center, for example (4, 6); both odd means a
                // corner, for example (3, 5); mixed parity, for example (4, 5), is an edge. Z is
                // not consulted.
                if ((GridPosition.X & 1) == 0 && (GridPosition.Y & 1) == 0)
                    return AllowedGridPlacement.Center;
                if ((GridPosition.X & 1) != 0 && (GridPosition.Y & 1) != 0)
                    return AllowedGridPlacement.Corner;
                return AllowedGridPlacement.Edge;
            }
        }

        public GridPlacement(Point3 gridPosition, int rotateTimes, bool isFlipped)
        {
            // Rejecting null here lets Equals, GetHashCode and Pivot read GridPosition without
            // null checks.
            if (gridPosition == null)
                throw new ArgumentNullException("gridPosition");

            _gridPosition = gridPosition;
            _rotateTimes = rotateTimes;
            _isFlipped = isFlipped;
        }

        public override bool Equals(object obj)
        {
            var other = obj as GridPlacement;
            if (object.Equals(other, null)) return false;

            return GridPosition == other.GridPosition && RotateTimes == other.RotateTimes && IsFlipped == other.IsFlipped;
        }

        public override int GetHashCode()
        {
            // Placements that are equal in all three fields give the same hash.
            return GridPosition.GetHashCode() ^ RotateTimes.GetHashCode() ^ IsFlipped.GetHashCode();
        }

        public static bool operator ==(GridPlacement left, GridPlacement right)
        {
            // Nulls are settled here, so Equals is never called on a null left operand.
            if (object.ReferenceEquals(left, null) && object.ReferenceEquals(right, null)) return true;
            if (object.ReferenceEquals(left, null) || object.ReferenceEquals(right, null)) return false;
            return left.Equals(right);
        }

        public static bool operator !=(GridPlacement left, GridPlacement right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            // The doubled braces are escaped literal braces, so the text is wrapped in { and }.
            return string.Format
            (
                "{{{0} Rotated {1} {2}}}",
                GridPosition,
                RotateTimes,
                IsFlipped ? "Flipped" : "Not Flipped"
            );
        }
    }
}
