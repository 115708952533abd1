/*
 * Fills a UI grid with one spawned item per inventory entry, either at once through Populate or
 * over time through the AnimatedPopulate coroutine. Both paths clear existing children and take an
 * item list from the Inventory singleton based on itemType and the grouping flags. They then pick
 * an InventoryLayout by item count and apply its cell size, column count, optional padding and
 * parent spacing before spawning. The animated path collects its spawned items in itemsToAnimate,
 * then reveals them one by one and counts up stacked items. SkipAnimatedPopulate sets a shared
 * flag that cuts every wait short and snaps counts to their final values. Awake must run first
 * because it caches the grid and its default alignment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LanteRia;

public class InventoryGrid : MonoBehaviour
{
	/// <summary>
	/// Selects which inventory collection DetermineInventory reads; None means the common scraps.
	/// </summary>
	public InventoryItemType itemType;
	/// <summary>
	/// When set, None and RareScrap grids show the combined scraps list; this wins over
	/// groupScrapsWithRareAndSpecial because that branch returns immediately.
	/// </summary>
	[SerializeField] private bool groupScrapsWithRare = true;
	[SerializeField] private bool groupScrapsWithRareAndSpecial;
	[SerializeField] private bool useLayoutPadding;
	/// <summary>
	/// DetermineLayout takes the first entry whose maxItemCount is at least the item count, so
	/// array order matters; if none matches, the last entry is used.
	/// </summary>
	[SerializeField] private InventoryLayout[] layouts;
	[SerializeField] private bool controlParentGroupSpacing;
	public bool showOne;
	/// <summary>
	/// Filled only by SpawnItem when animating, and replaced with an empty list by every ClearGrid.
	/// </summary>
	public List<InventoryItem> itemsToAnimate { get; private set; }
	
	
	/// <summary>
	/// Added on top of the layout's left padding, and only when useLayoutPadding is set.
	/// </summary>
	[SerializeField] private int additionalLeftPadding;
	private RectTransform rectTransform;
	private GridLayoutGroup grid;
	private HorizontalOrVerticalLayoutGroup parentLayoutGroup;
	private TextAnchor defaultChildAlignment;
	private int defaultLeftPadding;
	
	/// <summary>
	/// Reset at the start of each AnimatedPopulate and set by SkipAnimatedPopulate; every wait loop
	/// in the coroutine checks it.
	/// </summary>
	private bool skipAnimatedPopulate;
	
	private void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
		grid = GetComponent<GridLayoutGroup>();
		defaultChildAlignment = grid.childAlignment;
		defaultLeftPadding = grid.padding.left;
		
		// Only looked up when spacing control is on, and Populate only touches it under the same
		// flag.
		if (controlParentGroupSpacing)
			parentLayoutGroup = transform.parent.GetComponent<HorizontalOrVerticalLayoutGroup>();
	}
	
	/// <summary>
	/// forceCount, when positive, picks the layout as if that many items existed, but every actual
	/// item is still spawned; e.g. forceCount 10 with 3 items uses the layout for 10.
	/// </summary>
	public void Populate(bool centerAlignment = false, int forceCount = -1)
	{
		if (centerAlignment)
			grid.childAlignment = TextAnchor.MiddleCenter;
		else
			grid.childAlignment = defaultChildAlignment;
		
		ClearGrid();
		
		List<InventoryItemData> inventory = DetermineInventory();
		InventoryLayout layout = DetermineLayout(forceCount > 0 ? forceCount : inventory.Count);
		
		grid.cellSize = layout.cellSize;
		grid.constraintCount = layout.numColumns;
		
		if (controlParentGroupSpacing)
		{
			if (layout.doParentGroupSpacing)
				parentLayoutGroup.spacing = layout.parentGroupSpacing;
		}
		
		if (useLayoutPadding)
		{
			grid.padding.left = layout.leftPadding;
			// e.g. a layout left padding of 10 plus an additionalLeftPadding of 5 gives 15.
			grid.padding.left += additionalLeftPadding;
			grid.padding.top = layout.topPadding;
		}
		
		foreach (InventoryItemData data in inventory)
		{
			// Spawns without animation, so itemsToAnimate stays empty after a plain Populate.
			SpawnItem(data, layout.itemSizeScale, false, showOne);
		}
	}
	
	/// <summary>
	/// timeBetweenItems is in unscaled seconds and paces both items and count steps; allAtOnce
	/// drops the per-item wait, leaving only the staggered Animate delay.
	/// </summary>
	public IEnumerator AnimatedPopulate(float timeBetweenItems, Action onItemSpawned = null, Action onComplete = null, bool skipCounts = false, bool allAtOnce = false, float allAtOnceDelay = 0f, float animScale = 1f, bool centerAlignment = false, int forceCount = -1)
	{
		skipAnimatedPopulate = false;
		
		if (centerAlignment)
			grid.childAlignment = TextAnchor.MiddleCenter;
		else
			grid.childAlignment = defaultChildAlignment;
		
		ClearGrid();
		
		List<InventoryItemData> inventory = DetermineInventory();
		InventoryLayout layout = DetermineLayout(forceCount > 0 ? forceCount : inventory.Count);
		
		grid.cellSize = layout.cellSize;
		grid.constraintCount = layout.numColumns;
		
		if (controlParentGroupSpacing)
		{
			if (layout.doParentGroupSpacing)
				parentLayoutGroup.spacing = layout.parentGroupSpacing;
		}
		
		
		if (useLayoutPadding)
		{
			grid.padding.left = layout.leftPadding;
			grid.padding.left += additionalLeftPadding;
			grid.padding.top = layout.topPadding;
		}

		foreach (InventoryItemData data in inventory)
		{
			SpawnItem(data, layout.itemSizeScale, true);
		}

		// Yields one frame between spawning all items and starting their animations.
		yield return null;
		
		int count = 0;
		
		foreach (InventoryItem item in itemsToAnimate)
		{
			if (!allAtOnce)
			{
				float t = 0;
				// Unscaled time keeps the waits running even while Time.timeScale is zero.
				while (t < timeBetweenItems && !skipAnimatedPopulate)
				{
					yield return null;
					t += Time.unscaledDeltaTime;
				}
			}

			// The delay grows with the item's position; e.g. with allAtOnceDelay 0.1 the third
			// item starts after 0.2. The default of 0 gives no delay.
			item.Animate(count * allAtOnceDelay, animScale);

			count++;

			// Single items, and every item when skipCounts is set, fire onItemSpawned once without
			// counting; skipCounts also shows the final number at once.
			if (item.data.numberCollected <= 1 || skipCounts)
			{
				if (skipCounts)
					item.SetText(item.data.numberCollected.ToString());
				
				if (onItemSpawned != null)
					onItemSpawned();
			}
			else
			{
				// Waits for the reveal animation, then counts from 1 up to numberCollected one
				// step per interval; e.g. a stack of 3 fires onItemSpawned after the animation and
				// again at 2 and 3.
				yield return null;

				while (item.animating && !skipAnimatedPopulate)
				{
					yield return null;
				}

				if (onItemSpawned != null)
					onItemSpawned();
				
				int counter = 1;
				
				while (counter < item.data.numberCollected && !skipAnimatedPopulate)
				{
					float t = 0;
					while (t < timeBetweenItems && !skipAnimatedPopulate)
					{
						yield return null;
						t += Time.unscaledDeltaTime;
					}
					
					counter++;
					item.CountPunch();
					item.SetText(counter.ToString());

					if (onItemSpawned != null)
						onItemSpawned();
				}
				
				// Sets the final number even when skipping broke the count loop early.
				item.SetText(item.data.numberCollected.ToString());
			}
		}
		
		if (onComplete != null)
			onComplete();
	}
	
	/// <summary>
	/// Returns a new list copied from the Inventory collections; for an itemType not handled below,
	/// it stays null.
	/// </summary>
	private List<InventoryItemData> DetermineInventory()
	{
		List<InventoryItemData> inventory = null;
		
		if (groupScrapsWithRareAndSpecial)
		{
			if (itemType == InventoryItemType.None || itemType == InventoryItemType.RareScrap || itemType == InventoryItemType.Special)
				inventory = new List<InventoryItemData>(Inventory.instance.GetAllScrapsAndSpecials().Values);
		}
		
		if (groupScrapsWithRare)
		{
			if (itemType == InventoryItemType.None || itemType == InventoryItemType.RareScrap)
			{
				inventory = new List<InventoryItemData>(Inventory.instance.GetAllScraps().Values);
				return inventory;
			}
		}
		
		if (inventory != null)
			return inventory;
		
		if (itemType == InventoryItemType.None)
			inventory = new List<InventoryItemData>(Inventory.instance.scraps.Values);
		else if (itemType == InventoryItemType.RareScrap)
			inventory = new List<InventoryItemData>(Inventory.instance.rareScraps.Values);
		else if (itemType == InventoryItemType.Special)
			inventory = new List<InventoryItemData>(Inventory.instance.special.Values);
		else if (itemType == InventoryItemType.Tooth)
			inventory = new List<InventoryItemData>(Inventory.instance.teeth.Values);
		else if (itemType == InventoryItemType.Egg)
			inventory = new List<InventoryItemData>(Inventory.instance.eggs.Values);
		
		return inventory;
	}
	
	private InventoryLayout DetermineLayout(int count)
	{
		foreach (InventoryLayout layout in layouts)
		{
			if (count <= layout.maxItemCount)
				return layout;
		}
		
		// Reached only when the count exceeds every maxItemCount.
		return layouts[layouts.Length - 1];
	}
	
	/// <summary>
	/// May be called while the coroutine runs; every animated item, including ones not yet
	/// revealed, gets a punch and its final count immediately.
	/// </summary>
	public void SkipAnimatedPopulate()
	{
		skipAnimatedPopulate = true;
		
		foreach (InventoryItem item in itemsToAnimate)
		{
			item.CountPunch();
			item.SetText(item.data.numberCollected.ToString());
		}
	}
	
	/// <summary>
	/// Creates a fresh prefab instance rather than a pooled one. Passing false to SetParent keeps
	/// its local layout values under the grid instead of its world position.
	/// </summary>
	private void SpawnItem(InventoryItemData data, float itemScale = 1f, bool doAnim = false, bool showOne = false)
	{
		GameObject item = Instantiate(Inventory.instance.itemPrefab);
		InventoryItem inventoryItem = item.GetComponent<InventoryItem>();
		
		inventoryItem.rectTransform.SetParent(rectTransform, false);
		inventoryItem.Setup(data, itemScale, doAnim, showOne);
		
		if (doAnim)
			itemsToAnimate.Add(inventoryItem);
	}
	
	private void ClearGrid()
	{
		// Destroys every child of the grid, whether or not this component spawned it.
		for (int i = rectTransform.childCount - 1; i >= 0; i--)
		{
			Destroy(rectTransform.GetChild(i).gameObject);
		}
		
		itemsToAnimate = new List<InventoryItem>();
	}
}
