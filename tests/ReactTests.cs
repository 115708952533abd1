/*
 * Tests that drive the rendering helpers and tile contracts through HostLoop, then read what was
 * recorded. Each test calls HostLoop.Reset and builds its objects in code. It then acts through
 * HierarchyBounds, ObjectRenderer, PostRenderObject or a TileWorld, and checks Graphics.MeshDraws,
 * Gizmos.WireCubes or callback lists. The Single and exact-sequence assertions depend on those
 * records holding only the current test's entries. Frame-driven behaviour, such as the bounds
 * update and the post-render draw, is reached through HostLoop.Step.
 */
using System.Collections.Generic;
using System.Linq;
using React;
using React.Tiles;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class ReactTests
    {
        // A unit cube's mesh and renderer at a local position under a parent.
        static GameObject Cube(string name, Vector3 localPosition, Transform parent, Material material = null)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            // Only the mesh's bounds are set: one unit centred on its pivot, so each cube spans
            // half a unit either side of its position.
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one) };
            // Falls back to a shader-less material so every cube's renderer has some material to
            // draw with.
            go.AddComponent<MeshRenderer>().sharedMaterial = material ?? new Material((Shader)null);
            return go;
        }

        /// <summary>
        /// Translation part of a draw matrix, which is where the mesh's pivot ends up.
        /// </summary>
        static Vector3 Origin(Matrix4x4 matrix)
        {
            return matrix.MultiplyPoint(Vector3.zero);
        }

        // R1
        [Fact]
        public void FindHierarchyBounds_combines_every_renderer_under_the_object()
        {
            HostLoop.Reset();
            var root = new GameObject("Root");
            // The root has no renderer of its own, so only A, B and C count: A sits at world
            // (11,0,0), B under A at (11,3,0), and C at (8,0,0).
            root.transform.position = new Vector3(10, 0, 0);
            GameObject a = Cube("A", new Vector3(1, 0, 0), root.transform);
            Cube("B", new Vector3(0, 3, 0), a.transform);
            Cube("C", new Vector3(-2, 0, 0), root.transform);

            Bounds bounds = HierarchyBounds.FindHierarchyBounds(root);

            // x runs from C's 8-0.5 to A's 11+0.5, y runs from -0.5 to B's 3+0.5, and z is the
            // cube's own ±0.5.
            Assert.Equal(new Vector3(7.5f, -0.5f, -0.5f), bounds.min);
            Assert.Equal(new Vector3(11.5f, 3.5f, 0.5f), bounds.max);
        }

        [Fact]
        public void Update_keeps_the_bounds_that_the_gizmo_draws()
        {
            HostLoop.Reset();
            var root = new GameObject("Root");
            root.AddComponent<HierarchyBounds>();
            GameObject cube = Cube("A", new Vector3(2, 0, 0), root.transform);
            // The first step records bounds around (2,0,0). The second step, after the move, must
            // replace them, so the gizmo shows the latest Update.
            HostLoop.Step();
            cube.transform.localPosition = new Vector3(4, 0, 0);
            HostLoop.Step();

            root.SendMessage("OnDrawGizmosSelected");

            Gizmos.WireCube drawn = Gizmos.WireCubes.Single();
            Assert.Equal(new Vector3(4, 0, 0), drawn.center);
            Assert.Equal(Vector3.one, drawn.size);
            Assert.Equal(Color.magenta, drawn.color);
        }

        [Fact]
        public void FindHierarchyBounds_of_a_hierarchy_without_renderers_is_empty_at_the_origin()
        {
            HostLoop.Reset();
            var root = new GameObject("Root");
            root.transform.position = new Vector3(10, 0, 0);
            new GameObject("Child").transform.parent = root.transform;

            // Expects the default Bounds, with zero centre and size, not a box at the root's
            // (10,0,0).
            Assert.Equal(new Bounds(), HierarchyBounds.FindHierarchyBounds(root));
        }

        // R2
        [Fact]
        public void RenderObject_draws_children_with_composed_matrices_without_the_roots_position()
        {
            HostLoop.Reset();
            var root = new GameObject("Root");
            // The root's position (5,0,0) is dropped but its scale of 2 stays. The child draws at
            // 2*(1,0,0)+(0,10,0) = (2,10,0), and the grandchild at 2*((1,0,0)+(0,1,0))+(0,10,0) =
            // (2,12,0).
            root.transform.localPosition = new Vector3(5, 0, 0);
            root.transform.localScale = new Vector3(2, 2, 2);
            GameObject child = Cube("Child", new Vector3(1, 0, 0), root.transform);
            Cube("Grandchild", new Vector3(0, 1, 0), child.transform);

            ObjectRenderer.RenderObject(root, Matrix4x4.TRS(new Vector3(0, 10, 0), Quaternion.identity, Vector3.one));

            // The grandchild's draw is recorded before the child's, and the renderer-less root
            // draws nothing.
            Assert.Equal(new[] { new Vector3(2, 12, 0), new Vector3(2, 10, 0) }, Graphics.MeshDraws.Select(d => Origin(d.matrix)));
        }

        [Fact]
        public void RenderObject_override_material_takes_the_assigned_texture()
        {
            HostLoop.Reset();
            var texture = new Texture2D(4, 4);
            var assigned = new Material((Shader)null) { mainTexture = texture };
            var overrideMaterial = new Material((Shader)null);
            GameObject cube = Cube("Cube", Vector3.zero, null, assigned);

            // 1 is the pass limit. The override material receives the assigned material's main
            // texture and is then used for the single draw.
            ObjectRenderer.RenderObject(cube, Matrix4x4.identity, 1, overrideMaterial);

            Assert.Same(texture, overrideMaterial.mainTexture);
            Assert.Same(overrideMaterial, Graphics.MeshDraws.Single().material);
        }

        [Fact]
        public void RenderObject_uses_the_callbacks_material_or_falls_back_to_the_assigned_one()
        {
            HostLoop.Reset();
            var assigned = new Material((Shader)null);
            var other = new Material((Shader)null);
            GameObject cube = Cube("Cube", Vector3.zero, null, assigned);

            // A callback returning null means no replacement, so that draw falls back to the
            // renderer's assigned material.
            ObjectRenderer.RenderObject(cube, Matrix4x4.identity, m => other, 1);
            ObjectRenderer.RenderObject(cube, Matrix4x4.identity, m => null, 1);

            Assert.Equal(new[] { other, assigned }, Graphics.MeshDraws.Select(d => d.material));
        }

        [Fact]
        public void RenderObject_draws_no_more_passes_than_the_limit()
        {
            HostLoop.Reset();
            GameObject cube = Cube("Cube", Vector3.zero, null, new Material((Shader)null) { passCount = 3 });

            // The limit of 2 cuts the material's three passes down to passes 0 and 1, drawn in
            // that order.
            ObjectRenderer.RenderObject(cube, Matrix4x4.identity, 2);

            Assert.Equal(new[] { 0, 1 }, Graphics.MeshDraws.Select(d => d.pass));
        }

        [Fact]
        public void RenderObject_draws_nothing_where_SetPass_fails()
        {
            HostLoop.Reset();
            Shader unsupported = Shader.Find("Unsupported");
            // With an unsupported shader SetPass fails for both passes, and a pass whose SetPass
            // fails is not drawn.
            unsupported.isSupported = false;
            GameObject cube = Cube("Cube", Vector3.zero, null, new Material(unsupported) { passCount = 2 });

            ObjectRenderer.RenderObject(cube, Matrix4x4.identity, 2);

            Assert.Empty(Graphics.MeshDraws);
        }

        // R3
        [Fact]
        public void PostRenderObject_on_a_camera_draws_its_object_after_the_frame_renders()
        {
            HostLoop.Reset();
            var camera = new GameObject("Camera");
            camera.AddComponent<Camera>();
            var post = camera.AddComponent<PostRenderObject>();
            // The cube's own (1,0,0) does not appear in the draw; only RenderingWorldMatrix places
            // it, so its origin lands at (0,0,3).
            post.ObjectToRender = Cube("Cube", new Vector3(1, 0, 0), null);
            post.RenderingWorldMatrix = Matrix4x4.TRS(new Vector3(0, 0, 3), Quaternion.identity, Vector3.one);

            // Nothing is drawn until a frame is stepped.
            HostLoop.Step();

            Assert.Equal(new Vector3(0, 0, 3), Origin(Graphics.MeshDraws.Single().matrix));
        }

        // R4
        [Fact]
        public void Tiles_use_the_callbacks_IDestroyable_and_ObjectChangingEventArgs_as_contracts()
        {
            HostLoop.Reset();
            var w = new TileWorld();
            var changing = new List<ObjectChangingEventArgs>();
            // Subscribed before placing, so the placement's own ObjectChanging is caught too.
            w.Map.ObjectChanging += (s, e) => changing.Add(e);
            Tile tile = w.Place(w.Grass, 4, 4);
            GameObject instance = tile.InstantiatedTile;
            var pool = new List<Object>();

            IDestroyable destroyable = tile;
            // The callback receives the instance instead of the tile destroying it, so the caller
            // decides what happens to it, here pooling it.
            destroyable.Destroy(o => pool.Add(o));

            Assert.Equal(new Object[] { instance }, pool);
            // Compared with == so that Unity's overloaded equality accepts a cleared reference or
            // a destroyed object alike.
            Assert.True(tile.InstantiatedTile == null);
            // Exactly one ObjectChanging is expected across placing and destroying, and it names
            // the tile's map layer.
            Assert.Same(w.Map.GetLayer(tile), changing.Single().ChangingObject);
        }
    }
}
