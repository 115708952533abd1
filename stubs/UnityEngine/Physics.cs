// Stand-in for Unity's Physics: gravity and ray casts tested against the world bounds of enabled colliders.
namespace UnityEngine
{
    public static partial class Physics
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            HostLoop.Resetting += () => gravity = new Vector3(0f, -9.81f, 0f);
        }

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(origin, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        }

        // The nearest collider whose box the ray enters from outside within maxDistance; triggers count unless asked to ignore.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default(RaycastHit);
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero)
                return false;
            bool found = false;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                // UseGlobal is treated as hitting triggers, with no global setting consulted;
                // Unity reads Physics.queriesHitTriggers, true by default, for it.
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0
                    || (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore))
                    continue;
                Vector3 normal;
                float t = Enter(c.bounds, origin, dir, out normal);
                if (t >= 0f && t <= maxDistance && (!found || t < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { point = origin + dir * t, normal = normal, distance = t, collider = c };
                    found = true;
                }
            }
            return found;
        }

        // Slab test: the distance at which the ray enters the box and the face's normal, or -1 if it misses or starts inside.
        private static float Enter(Bounds box, Vector3 origin, Vector3 dir, out Vector3 normal)
        {
            normal = Vector3.zero;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            Vector3 lo = box.min, hi = box.max;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z;
                float d = axis == 0 ? dir.x : axis == 1 ? dir.y : dir.z;
                float a = axis == 0 ? lo.x : axis == 1 ? lo.y : lo.z;
                float b = axis == 0 ? hi.x : axis == 1 ? hi.y : hi.z;
                if (d == 0f)
                {
                    if (o < a || o > b)
                        return -1f;
                    continue;
                }
                float t1 = (a - o) / d, t2 = (b - o) / d;
                if (t1 > t2)
                {
                    float s = t1; t1 = t2; t2 = s;
                }
                if (t1 > near)
                {
                    near = t1;
                    normal = Vector3.zero;
                    if (axis == 0) normal.x = -Mathf.Sign(d);
                    else if (axis == 1) normal.y = -Mathf.Sign(d);
                    else normal.z = -Mathf.Sign(d);
                }
                far = Mathf.Min(far, t2);
            }
            return near >= 0f && near <= far ? near : -1f;
        }
    }
}
