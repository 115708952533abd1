/*
 * Builds a scene object for one grid tile and positions it from grid coordinates in which each
 * cell spans two units. Odd and even values in those coordinates mark centers, edges and corners.
 * InstantiateTile chooses a prefab, creates it through the supplied callback, and may take
 * rotation and flip from the definition's directive placement. It then parents the object and sets
 * its position, rotation and scale. Destroy returns the object to a callback and clears both
 * object references, so InstantiateTile can run again. The footprint methods swap width and height
 * on odd rotations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace React.Tiles
{
    [Serializable]
    public class Tile : IDestroyable
    {
        [SerializeField]
        private TileDefinition _definition;
        public TileDefinition Definition
        {
            get { return _definition; }
        }

        [SerializeField]
        private GridPlacement _placement;
        public GridPlacement Placement
        {
            get { return _placement; }
        }

        [SerializeField]
        private TileEdging _edging;
        public TileEdging Edging
        {
            get { return _edging; }
            set
            {
                // Null is refused because Equals, GetHashCode and ToString read Edging without
                // checking.
                if (value == null)
                    throw new ArgumentNullException("value", "Edging cannot be set to null.");

                _edging = value;
            }
        }

        [SerializeField]
        private GameObject _instantiatedTile;
        public GameObject InstantiatedTile
        {
            get { return _instantiatedTile; }
            private set { _instantiatedTile = value; }
        }

        [SerializeField]
        private GameObject _instantiatedTilePrefab;
        public GameObject InstantiatedTilePrefab
        {
            get { return _instantiatedTilePrefab; }
            private set { _instantiatedTilePrefab = value; }
        }

        public Tile(TileDefinition definition, GridPlacement placement, TileEdging edging)
        {
            if (definition == null)
                throw new ArgumentNullException("definition");
            if (placement == null)
                throw new ArgumentNullException("placement");
            if (edging == null)
                throw new ArgumentNullException("edging");

            _definition = definition;
            _placement = placement;
            _edging = edging;
        }

        /// <summary>
        /// This stays false until InstantiateTile succeeds, and becomes false again after Destroy.
        /// </summary>
        public bool AreSerializedFieldsValid
        {
            get
            {
                return
                    Definition != null &&
                    Placement != null &&
                    Edging != null &&
                    InstantiatedTile != null;
            }
        }

        public void Destroy(DestroyCallback destroy)
        {
            // A failure here, such as destroying a tile that was never instantiated, is logged,
            // not thrown to the caller.
            try
            {
                DestroyInstantiatedTile(destroy);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <param name="adjacentTiles">
        /// If null, the default tile prefab will be used instead.
        /// </param>
        /// <param name="tileParent">
        /// The parent that the instantiated tiles should be child of.
        /// </param>
        public void InstantiateTile(AdjacentTileCollection adjacentTiles, Transform tileParent, Vector2 worldGridSize, InstantiateCallback instantiate)
        {
            if (instantiate == null)
                throw new ArgumentNullException("instantiate");

            if (InstantiatedTile != null)
                throw new InvalidOperationException("The tile has already been instantiated.");

            // Without neighbour information, placement is kept exactly as given.
            if (adjacentTiles == null)
            {
                InstantiatedTilePrefab = Definition.DefaultTilePrefab;
            }
            else
            {
                GridPlacement directivePlacement;
                try
                {
                    InstantiatedTilePrefab = Definition.GetTilePrefab(adjacentTiles, out directivePlacement);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    return;
                }

                // This and the catch above return with InstantiatedTile still null, so the tile
                // can be instantiated again later.
                if (InstantiatedTilePrefab == null)
                {
                    Debug.LogWarning("The tile definition didn't provide a prefab for the tile.");
                    return;
                }

                // This must run before the transform is set below, because position, rotation and
                // scale all read Placement. Only rotation and flip come from the directive; the
                // grid position is kept. Because Placement is part of GetHashCode, the tile's hash
                // can change here.
                if (directivePlacement != null)
                {
                    _placement = new GridPlacement(Placement.GridPosition, directivePlacement.RotateTimes, directivePlacement.IsFlipped);
                }
            }

            // A result that is not a GameObject becomes null through the cast, and the check below
            // catches it.
            InstantiatedTile = instantiate(InstantiatedTilePrefab) as GameObject;

            if (InstantiatedTile == null)
            {
                Debug.LogError("There was a problem instantiating a tile of type " + InstantiatedTilePrefab.name + ".");
                return;
            }

            InstantiatedTile.transform.parent = tileParent;

            InstantiatedTile.transform.localPosition = GetLocalPosition(worldGridSize);
            InstantiatedTile.transform.localRotation = GetLocalRotation();
            InstantiatedTile.transform.localScale = GetLocalScale();

            if (Definition.HideInHierarchy)
                InstantiatedTile.hideFlags = HideFlags.HideInHierarchy;
        }

        private void DestroyInstantiatedTile(DestroyCallback destroy)
        {
            if (InstantiatedTile == null)
                throw new InvalidOperationException("Trying to destroy a tile that isn't instantiated.");

            // If the callback throws, the references below are not cleared.
            destroy(InstantiatedTile);

            _instantiatedTile = null;
            _instantiatedTilePrefab = null;
        }

        public IEnumerable<Point2> GridArea
        {
            get
            {
                int gridMinX, gridMaxX, gridMinY, gridMaxY;
                GetGridMinMax(out gridMinX, out gridMaxX, out gridMinY, out gridMaxY);

                // The step is two because each cell spans two grid units. The bounds come from
                // GetGridMinMax, whose maxima are exclusive.
                for (int y = gridMinY; y < gridMaxY; y += 2)
                {
                    for (int x = gridMinX; x < gridMaxX; x += 2)
                    {
                        yield return new Point2(x, y);
                    }
                }
            }
        }

        public void GetGridMinMax(out int minX, out int maxX, out int minY, out int maxY)
        {
            int width, height;
            // Odd quarter turns swap the footprint's width and height.
            if ((Placement.RotateTimes & 1) == 0)
            {
                width = Definition.GridWidth;
                height = Definition.GridHeight;
            }
            else
            {
                width = Definition.GridHeight;
                height = Definition.GridWidth;
            }

            Point3 gridPosition = Placement.GridPosition;

            int widthDiv2 = width / 2;
            // Width 3 at X = 4 gives minX 2 and maxX 8, so GridArea yields X = 2, 4 and 6. Width 2
            // at X = 5 gives minX 3, plus 2 for even width, which is 5, and maxX 9, so it yields X
            // = 5 and 7. Y follows the same rule.
            minX = gridPosition.X - widthDiv2 * 2;
            if ((width & 1) == 0)
                minX += 2;
            maxX = gridPosition.X + (widthDiv2 + 1) * 2;

            int heightDiv2 = height / 2;
            minY = gridPosition.Y - heightDiv2 * 2;
            if ((height & 1) == 0)
                minY += 2;
            maxY = gridPosition.Y + (heightDiv2 + 1) * 2;
        }

        public Vector3 GetLocalPosition(Vector2 worldGridSize)
        {
            int width, height;
            if ((Placement.RotateTimes & 1) == 0)
            {
                width = Definition.GridWidth;
                height = Definition.GridHeight;
            }
            else
            {
                width = Definition.GridHeight;
                height = Definition.GridWidth;
            }

            var gridPosition = (Point2)Placement.GridPosition;
            // Odd sizes shift the position back by one grid unit. For example, width 3 at X = 4
            // with a world cell size of 1 gives (4 + 2 - 1) * 0.5 = 2.5, and width 2 at X = 5
            // gives (5 + 2) * 0.5 = 3.5. Grid Y maps to world Z, and world Y is 0.
            float offsetX = (width & 1) == 1 ? -1 : 0;
            float offsetY = (height & 1) == 1 ? -1 : 0;
            return new Vector3((gridPosition.X + 2 + offsetX) * (worldGridSize.x / 2), 0, (gridPosition.Y + 2 + offsetY) * (worldGridSize.y / 2));
        }

        public Quaternion GetLocalRotation()
        {
            // Each RotateTimes step is a 90 degree turn about the vertical axis.
            return Quaternion.Euler(0, 90 * Placement.RotateTimes, 0);
        }

        public Vector3 GetLocalScale()
        {
            // Before instantiation, the default prefab's scale is used. A flip mirrors only the X
            // axis by negating its scale.
            var tilePrefabForScale = InstantiatedTilePrefab != null ? InstantiatedTilePrefab.transform : Definition.DefaultTilePrefab.transform;
            var localScale = tilePrefabForScale.localScale;
            if (Placement.IsFlipped)
                localScale.x = -localScale.x;
            return localScale;
        }

        public Matrix4x4 GetLocalRotationScaleMatrix()
        {
            // Combines the same rotation and scale used for the instantiated object, without
            // translation.
            return Matrix4x4.TRS(Vector3.zero, GetLocalRotation(), GetLocalScale());
        }

        public override bool Equals(object obj)
        {
            var other = obj as Tile;
            if (object.ReferenceEquals(other, null)) return false;

            // Placement is compared by value through GridPlacement's operator.
            return Definition == other.Definition && Placement == other.Placement && Edging == other.Edging;
        }

        public override int GetHashCode()
        {
            return Definition.GetHashCode() ^ Placement.GetHashCode() ^ Edging.GetHashCode();
        }

        public static bool operator ==(Tile left, Tile right)
        {
            if (object.ReferenceEquals(left, null) && object.ReferenceEquals(right, null)) return true;
            if (object.ReferenceEquals(left, null) || object.ReferenceEquals(right, null)) return false;
            return left.Equals(right);
        }

        public static bool operator !=(Tile left, Tile right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            return string.Format
            (
                "{0}: {1} | {2}",
                Definition.name,
                Placement,
                Edging.EdgeCount
            );
        }
    }
}
