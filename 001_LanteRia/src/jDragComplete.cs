/*
 * Holds a whole dragon's layout as serialized data: segments made of chunk objects, a background
 * index, and the mesh, materials and offset for the top-down head.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each segment's first chunk holds its stage data and body.
/// </summary>
public class jDragComplete : MonoBehaviour
{
    [Serializable]
    public class Chunk
    {
        public ChunkObject ChunkObj;
    }

    [Serializable]
    public class Segment
    {
        public List<Chunk> ChunkList = new List<Chunk>();
    }

    public List<Segment> SegmentList = new List<Segment>();

    [Header("Background")]
    public int myBG;

    [Header("Top Down")]
    public Material DragonTexture;
    public Mesh headMesh;
    public Material headMaterial;
    public Vector3 headOffset;
}
