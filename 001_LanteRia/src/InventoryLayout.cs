/*
 * Asset holding one grid preset that InventoryGrid picks by item count; itemSizeScale, default 1,
 * is passed to each spawned item.
 */
using UnityEngine;
using LanteRia;

[CreateAssetMenu(fileName = "Inventory Layout", menuName = "EarthNight/Inventory Layout")]
public class InventoryLayout : ScriptableObject
{
	public int maxItemCount;
	public int numColumns;
	public Vector2 cellSize;
	public int leftPadding;
	public int topPadding;
	public bool doParentGroupSpacing;
	public float parentGroupSpacing;
	public float itemSizeScale = 1f;
}
