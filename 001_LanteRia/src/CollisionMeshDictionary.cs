using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UseCollisionDictionary can be switched off for one dragon; OriginalUseCollisionDictionary is
/// the setting it goes back to.
/// </summary>
public class CollisionMeshDictionary : MonoBehaviour
{
    public static CollisionMeshDictionary Instance { get; private set; }

    [SerializeField]
    private bool useCollisionDictionary = true;

    public bool UseCollisionDictionary { get; set; }
    public bool OriginalUseCollisionDictionary { get { return useCollisionDictionary; } }

    private Dictionary<string, Mesh> meshes = new Dictionary<string, Mesh>();

    void Awake()
    {
        Instance = this;
        UseCollisionDictionary = useCollisionDictionary;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void ClearDictionary()
    {
        meshes.Clear();
    }
}
