/*
 * Tests how the Inventory files a run's pickups and how an InventoryGrid shows one item type of
 * them. Bag resets the world, loads a scene holding an item prefab, the Inventory with four sprite
 * collections and a grid with two layouts, then calls InitInventory. Tests add items by sprite
 * name, value and item type, fill the grid with Populate or the AnimatedPopulate coroutine, run
 * frames, and read the cells back from the grid's InventoryItem children through their Text count
 * and tk2dSprite. The grid's itemType picks which bucket is shown and its item count picks the
 * layout.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Game
{
    public class InventoryTests : GameTest
    {
        // G19: a run's pickups go into the inventory (plain scraps as j2DScraps files them), and the scraps grid
        // shows each scrap once, with its count, its art from the scraps collection and the scraps' scale.
        [Fact]
        public void A_runs_scraps_show_in_the_scraps_grid_with_their_counts_and_art()
        {
            // A grid of the None type shows the plain scraps.
            Bag bag = Bag.Open(InventoryItemType.None);
            Inventory.instance.AddToInventory("SCR_BlackChunks", 500, InventoryItemType.None);
            // The same scrap twice makes one cell counting 2; the lamp, added once, shows an empty
            // count.
            Inventory.instance.AddToInventory("SCR_BlackChunks", 500, InventoryItemType.None);
            Inventory.instance.AddToInventory("SCR_Lamp", 3500, InventoryItemType.None);
            // The tooth goes to the Tooth bucket, so it is not among the scraps cells.
            Inventory.instance.AddToInventory("PU_Tooth-1-1", 100000, InventoryItemType.Tooth);

            bag.grid.Populate();
            HostLoop.Run(1);

            InventoryItem[] items = bag.Items();
            Assert.Equal(new[] { "SCR_BlackChunks", "SCR_Lamp" }, items.Select(item => item.data.spriteName));
            Assert.Equal(new[] { "2", "" }, items.Select(Count));
            // Assert.Same checks the very collection the Bag handed to the Inventory.
            Assert.Same(bag.scrapsCollection, Sprite(items[0]).Collection);
            Assert.Equal(Vector3.one * Inventory.SPRITE_SCALE_SCRAPS, Sprite(items[0]).scale);
        }

        // The death screen's animated fill: items come in one by one and a stack counts up, each count reported;
        // skipping shows every total at once.
        [Fact]
        public void The_animated_fill_counts_each_stack_up_and_a_skip_shows_the_totals()
        {
            // An Egg grid, showing eggs with the eggs' scale.
            Bag bag = Bag.Open(InventoryItemType.Egg);
            for (int i = 0; i < 3; i++)
            {
                // Three Space eggs stack into one cell; the Red-Fire egg gets its own.
                Inventory.instance.AddToInventory("PU_Egg-Space", 250000, InventoryItemType.Egg);
            }
            Inventory.instance.AddToInventory("PU_Egg-Red-Fire", 150000, InventoryItemType.Egg);
            int reported = 0;
            bool done = false;

            // The first callback runs once per count step: 1, 2 and 3 for the Space stack and 1
            // for the Red-Fire egg make the 4 asserted; the second runs when the fill ends.
            bag.grid.StartCoroutine(bag.grid.AnimatedPopulate(0.1f, () => reported++, () => done = true));
            HostLoop.RunSeconds(0.3f);
            // At 0.3 seconds the first stack is still counting up and shows 1.
            Assert.Equal("1", Count(bag.Items()[0]));
            HostLoop.RunSeconds(2f);

            Assert.True(done);
            Assert.Equal(4, reported);
            Assert.Equal(new[] { "3", "" }, bag.Items().Select(Count));
            Assert.Equal(Vector3.one * Inventory.SPRITE_SCALE_EGGS, Sprite(bag.Items()[0]).scale);

            // A fourth Space egg, so the skip must show the total 4 straight away rather than
            // count up to it.
            Inventory.instance.AddToInventory("PU_Egg-Space", 250000, InventoryItemType.Egg);
            bag.grid.StartCoroutine(bag.grid.AnimatedPopulate(0.1f));
            HostLoop.Run(3);
            // Three frames into the new fill the skip is asked for; two more frames show every
            // total.
            bag.grid.SkipAnimatedPopulate();
            HostLoop.Run(2);
            Assert.Equal("4", Count(bag.Items()[0]));
        }

        // Each grid shows its own bucket (teeth alone, power-ups alone) with that bucket's art, in the first layout
        // whose item count fits, or the last past them all.
        [Fact]
        public void Each_grid_shows_its_bucket_in_the_layout_that_fits_its_count()
        {
            // Three items of three types: only the tooth belongs to this grid.
            Bag bag = Bag.Open(InventoryItemType.Tooth);
            Inventory.instance.AddToInventory("PU_Tooth-1-1", 100000, InventoryItemType.Tooth);
            Inventory.instance.AddToInventory("SCR_BlackChunks", 500, InventoryItemType.None);
            Inventory.instance.AddToInventory("PU_Shield", 40000, InventoryItemType.Special);

            bag.grid.Populate();
            HostLoop.Run(1);
            Assert.Equal(new[] { "PU_Tooth-1-1" }, bag.Items().Select(item => item.data.spriteName));
            Assert.Same(bag.teethCollection, Sprite(bag.Items()[0]).Collection);
            Assert.Equal(Vector3.one * Inventory.SPRITE_SCALE_TEETH, Sprite(bag.Items()[0]).scale);
            // One tooth fits the first layout, which allows up to 4 items, so its 4 columns are
            // used.
            Assert.Equal(4, bag.grid.GetComponent<GridLayoutGroup>().constraintCount);

            bag.grid.itemType = InventoryItemType.Special;
            // With 20 given as the count, past both layouts' 4 and 12, the last layout is used and
            // its 8 columns are asserted.
            bag.grid.Populate(false, 20);
            HostLoop.Run(1);
            Assert.Equal(new[] { "PU_Shield" }, bag.Items().Select(item => item.data.spriteName));
            Assert.Same(bag.powerupsCollection, Sprite(bag.Items()[0]).Collection);
            Assert.Equal(8, bag.grid.GetComponent<GridLayoutGroup>().constraintCount);
        }

        static string Count(InventoryItem item)
        {
            // The item prefab holds one Text, the Count child, so this is the item's count.
            return item.GetComponentInChildren<Text>().text;
        }

        static tk2dSprite Sprite(InventoryItem item)
        {
            // The item prefab's only tk2dSprite is its Sprite child.
            return item.GetComponentInChildren<tk2dSprite>();
        }

        /// <summary>
        /// The persistent Inventory with its item prefab and sprite collections, a grid of one item type as the
        /// death screen and pause menu hold them, and a run started (LoadingManager empties the inventory then).
        /// </summary>
        class Bag
        {
            public InventoryGrid grid;
            /// <summary>
            /// Made once per Bag and handed to the Inventory, so the tests can compare a cell's
            /// collection with them by reference.
            /// </summary>
            public tk2dSpriteCollectionData scrapsCollection = ScriptableObject.CreateInstance<tk2dSpriteCollectionData>();
            public tk2dSpriteCollectionData teethCollection = ScriptableObject.CreateInstance<tk2dSpriteCollectionData>();
            public tk2dSpriteCollectionData powerupsCollection = ScriptableObject.CreateInstance<tk2dSpriteCollectionData>();

            public static Bag Open(InventoryItemType type)
            {
                // Each Bag starts from a fresh world and working folder.
                GameKit.Reset();
                Bag bag = new Bag();
                GameKit.LoadScene(() => bag.Build(type));
                // InitInventory runs after the scene has woken, with the Inventory already in it.
                Inventory.instance.InitInventory();
                return bag;
            }

            void Build(InventoryItemType type)
            {
                // The item prefab holds InventoryItem with a RectTransform, a Sprite child and a
                // Count child, set on its private fields.
                GameObject prefab = HostLoop.CreatePrefab("InventoryItem");
                InventoryItem item = prefab.AddComponent<InventoryItem>();
                item.rectTransform = prefab.AddComponent<RectTransform>();
                GameKit.Set(item, "sprite", GameKit.Add<tk2dSprite>("Sprite", prefab.transform));
                GameKit.Set(item, "text", GameKit.Add<Text>("Count", prefab.transform));

                Inventory inventory = GameKit.Add<Inventory>("Inventory");
                inventory.itemPrefab = prefab;
                GameKit.Set(inventory, "scrapsCollection", scrapsCollection);
                GameKit.Set(inventory, "teethCollection", teethCollection);
                // The eggs collection is not kept; the egg test checks only the scale.
                GameKit.Set(inventory, "eggsCollection", ScriptableObject.CreateInstance<tk2dSpriteCollectionData>());
                GameKit.Set(inventory, "powerupsCollection", powerupsCollection);

                // The grid object gets an Image and a GridLayoutGroup, whose constraintCount the
                // layout test reads.
                grid = GameKit.Add<Image>("Grid").gameObject.AddComponent<InventoryGrid>();
                grid.gameObject.AddComponent<GridLayoutGroup>();
                grid.itemType = type;
                // Layouts in order: up to 4 items in 4 columns, up to 12 items in 8 columns.
                GameKit.Set(grid, "layouts", new[] { Layout(4, 4), Layout(12, 8) });
            }

            static InventoryLayout Layout(int maxItemCount, int numColumns)
            {
                InventoryLayout layout = ScriptableObject.CreateInstance<InventoryLayout>();
                layout.maxItemCount = maxItemCount;
                layout.numColumns = numColumns;
                layout.cellSize = new Vector2(50f, 50f);
                return layout;
            }

            public InventoryItem[] Items()
            {
                // Items come back in hierarchy order, the order the tests compare their names and
                // counts in.
                return grid.GetComponentsInChildren<InventoryItem>();
            }
        }
    }
}
