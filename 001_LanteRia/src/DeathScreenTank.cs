/*
 * Holds inspector-set references and positions for a death-screen tank; it has no behaviour of its
 * own.
 */
using UnityEngine;

public class DeathScreenTank : MonoBehaviour
{
	public float offScreenY;

	public float waterMinY;

	public SuperTextMesh meterText;

	public ParticleSystem waterParticles;

	public Transform waterSprite;

	public Transform tweenRoot;

	public Vector3 onScreenPos = new Vector3(-720f, 375f);
}
