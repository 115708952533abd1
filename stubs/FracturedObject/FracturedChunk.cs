// Stand-in for a fractured object's chunk: an impact frees the chunk and pushes its Rigidbody (if any) away from
// the impact point with the given force.
using UnityEngine;

public class FracturedChunk : MonoBehaviour
{
    public bool IsDetachedChunk { get; private set; }

    public void Impact(Vector3 v3Position, float fExplosionForce, float fRadius, bool bAlsoImpactFreeChunks)
    {
        if (IsDetachedChunk && !bAlsoImpactFreeChunks) return;
        IsDetachedChunk = true;
        Rigidbody body = GetComponent<Rigidbody>();
        if (body == null) return;
        body.isKinematic = false;
        Vector3 away = transform.position - v3Position;
        body.AddForce(away.normalized * fExplosionForce, ForceMode.Impulse);
    }
}
