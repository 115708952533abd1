using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A whole dragon: its segments, each made of chunks whose first chunk holds the stage data and
/// body, the background variant it runs over, and the look of its top-down copy seen while
/// skydiving.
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
