/*
 * Drives the lobby's appraiser shop through its dialogue and input to check what a save can buy or
 * upgrade and what each purchase takes from it. Each shop test builds the room afresh with
 * Shop.Open and passes a callback that fills the save before the shelves are built and the room is
 * entered. The test then steps through lines with Next, walks with Move, asks with a Confirm
 * press, commits with HoldConfirm, and finally reads the SavedGameManager singleton. The market
 * test loads only the stock market with the ScrapTable asset and checks its prices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using Tier = jPowerUpManager.PowerUpItem.UpgradeTier;
using Tooth = jPowerUpManager.DragonToothType;

namespace Tests.Game
{
    public class ShopTests : GameTest
    {
        // G18: Dave lists what the save can afford; on the shelves Confirm on an owned power-up asks, holding
        // Confirm upgrades it and pays its water, teeth and eggs.
        [Fact]
        public void Holding_confirm_on_an_owned_powerup_upgrades_it_and_pays_water_teeth_and_eggs()
        {
            // The save holds 900000 water (the 9 liters of the helper's name, at 100000 a liter,
            // as the tank test's 5000000 for 50 liters bears out), three WORLD_1_1 teeth, one
            // FABERGE tooth, one space egg and one red-fire egg.
            Shop shop = Shop.Open(OwnsTheLightSwordWith9Liters);
            Assert.Equal("Looks like you can purchase the Light Bread!", shop.Said);
            // The two affordability lines each wait for Confirm, and both are passed before input
            // moves the selection.
            shop.Next();
            Assert.Equal("Also looks like you can afford to upgrade your water tank or Light Sword!", shop.Said);
            shop.Next();

            // From the room, one step right lands on the Light Sword's slot, and the room's ink
            // story records the choice in its CURRENTLY_SELECTED_ITEM variable.
            shop.Move(1);
            Assert.Equal("Light Sword", shop.room.story.variablesState["CURRENTLY_SELECTED_ITEM"]);
            // A plain press on an owned power-up only brings up the question; nothing is paid
            // until the hold below.
            GameKit.Press("Confirm", 10);
            Assert.Equal("Upgrade the Light Sword? Hold to confirm.", shop.Said);
            // A 1.2-second hold commits, and the 4 seconds after it let the upgrade and the save
            // write finish before the save is read.
            shop.HoldConfirm(1.2f);
            HostLoop.RunSeconds(4f);

            SavedGameManager save = SavedGameManager.instance;
            Assert.Equal(Tier.UPGRADED, save.GetPowerUps()[PowerUpType.SWORD_LIGHT].ItemLevel);
            // Costs worked from the starting save: water goes from 900000 to 700000, a cost of
            // 200000; WORLD_1_1 teeth go from 3 to 1, a cost of two; and the single FABERGE tooth
            // and the space egg are spent.
            Assert.Equal(700000, save.GetWater());
            Assert.Equal(1, save.GetDragonTeeth()[Tooth.WORLD_1_1]);
            Assert.Equal(0, save.GetDragonTeeth()[Tooth.FABERGE]);
            Assert.Equal(0, save.GetEggs()["space"]);
            // The upgrade is written to the save file as well as held in memory.
            Assert.True(File.Exists(GameKit.SaveFile));
        }

        // Buying: a locked power-up the water covers is bought for its price; one it doesn't is refused.
        [Fact]
        public void A_locked_powerup_is_bought_with_water_only_when_the_tank_holds_its_price()
        {
            // Same starting save; two Next calls pass the opening lines, and two steps right go
            // past the Light Sword to the Light Bread.
            Shop shop = Shop.Open(OwnsTheLightSwordWith9Liters);
            shop.Next();
            shop.Next();
            shop.Move(1);

            shop.Move(1);
            GameKit.Press("Confirm", 10);
            Assert.Equal("Buy the Light Bread? Hold to confirm.", shop.Said);
            // Six seconds cover the hold and the reveal line that names the bought item.
            shop.HoldConfirm(1.2f);
            HostLoop.RunSeconds(6f);
            Assert.Equal("That's the Light Bread.", shop.Said);
            shop.Next();
            // Bought means BASE tier, and the price worked from the tank is 900000 − 300000 =
            // 600000; no teeth or eggs are checked here.
            Assert.Equal(Tier.BASE, SavedGameManager.instance.GetPowerUps()[PowerUpType.BREAD_LIGHT].ItemLevel);
            Assert.Equal(300000, SavedGameManager.instance.GetWater());

            // One more step right reaches the Double Jump, and with 300000 left the single press
            // draws a refusal instead of the hold question.
            shop.Move(1);
            GameKit.Press("Confirm", 10);
            Assert.Equal("You can't afford the Double Jump yet.", shop.Said);
            // The refused item stays at LOCKED.
            Assert.Equal(Tier.LOCKED, SavedGameManager.instance.GetPowerUps()[PowerUpType.DOUBLE_JUMP].ItemLevel);
        }

        // The tank: holding Confirm on it upgrades it to the next level of the table and pays that level's costs.
        [Fact]
        public void Holding_confirm_on_the_tank_upgrades_it_to_the_next_level_for_its_costs()
        {
            Shop shop = Shop.Open(OwnsTheLightSwordWith9Liters);
            shop.Next();
            shop.Next();

            // One step left from the room goes to the water tank instead of the shelves.
            shop.Move(-1);
            GameKit.Press("Confirm", 10);
            Assert.Equal("Want a bigger tank? Hold to confirm.", shop.Said);
            shop.HoldConfirm(1.2f);
            // Twelve seconds cover the tank's upgrade and the line that reports its new size.
            HostLoop.RunSeconds(12f);

            SavedGameManager save = SavedGameManager.instance;
            // Tank level 0 to 1: max water goes to 5000000 (the 50 liters of the closing line),
            // water drops from 900000 to 400000 for a cost of 500000, and one WORLD_1_1 tooth (3
            // to 2) and the red-fire egg are spent.
            Assert.Equal(1, save.GetWaterTankLevel());
            Assert.Equal(5000000, save.maxWater);
            Assert.Equal(400000, save.GetWater());
            Assert.Equal(2, save.GetDragonTeeth()[Tooth.WORLD_1_1]);
            Assert.Equal(0, save.GetEggs()["red-fire"]);
            Assert.Equal("There. Now it holds 50 liters.", shop.Said);
        }

        // A tooth brought back from a run: the next visit reveals it and unlocks its power-up, and saves that.
        [Fact]
        public void A_new_tooth_unlocks_its_powerup_on_the_next_visit()
        {
            // The save gets only one WORLD_1_2 tooth and every tooth power-up locked; no water,
            // eggs or tutorial flags are stored.
            Shop shop = Shop.Open(save =>
            {
                save.StoreDragonTeeth(new Dictionary<Tooth, int> { [Tooth.WORLD_1_2] = 1 });
                StorePowerups(save);
            });
            // The visit opens with the teeth lines instead of the affordability ones, because Open
            // runs DetermineNewContent only after this callback has filled the save.
            Assert.Equal("Ooh, you brought teeth!", shop.Said);
            shop.Next();
            Assert.Equal("Let's put them on the shelf.", shop.Said);
            shop.Next();
            // Two seconds let the shelf reveal play before the line naming the unlocked power-up.
            HostLoop.RunSeconds(2f);
            Assert.Equal("That's the Light Bread.", shop.Said);
            shop.Next();

            // The WORLD_1_2 tooth's power-up here is the Light Bread; unlocking raises it from
            // LOCKED to BASE, and the file is written during the same visit.
            Assert.Equal(Tier.BASE, SavedGameManager.instance.GetPowerUps()[PowerUpType.BREAD_LIGHT].ItemLevel);
            Assert.True(File.Exists(GameKit.SaveFile));
        }

        // A save with nothing in it gets the kick-out line and leaves the room, the visit counted.
        [Fact]
        public void Dave_sends_a_player_with_nothing_to_sell_away()
        {
            // An empty callback leaves the save with no water, teeth, eggs or power-ups stored.
            Shop shop = Shop.Open(save => { });
            Assert.Equal("Come back when you've got something worth my time.", shop.Said);
            shop.Next();
            // Three seconds after the last line the room has been left.
            HostLoop.RunSeconds(3f);

            Assert.False(AppraiserRoom.inAppraiserRoom);
            // Open stores one visit before entering, and the kick-out still counts, raising it to
            // 2.
            Assert.Equal(2, SavedGameManager.instance.GetAppRoomVisits());
        }

        // The market: each item's price today stays within its volatility of its base value and is the same all
        // day; the risers come first; an item the table doesn't list is worth nothing.
        [Fact]
        public void The_market_prices_items_from_the_table_within_their_volatility()
        {
            // Only a ScrapStockMarket with the ScrapTable is loaded, with no room or save.
            GameKit.Reset();
            ScrapTable table = Program.LoadAsset<ScrapTable>("ScrapTable");
            GameKit.LoadScene(() => GameKit.Set(GameKit.Add<ScrapStockMarket>("Market"), "scrapTable", table));
            ScrapStockMarket market = ScrapStockMarket.instance;

            foreach (PowerupData data in table.powerupList)
            {
                int value = market.GetPowerupValueToday(data.powerupType);
                // Each price must lie within ±20% of its base value; a base of 1000, for example,
                // must price between 800 and 1200.
                Assert.InRange(value, data.marketData.baseValue * 0.8f, data.marketData.baseValue * 1.2f);
                // Asking twice gives the same value, so the day's price is not rerolled on each
                // call.
                Assert.Equal(value, market.GetPowerupValueToday(data.powerupType));
            }
            // An id missing from the table prices at 0.
            Assert.Equal(0, market.GetScrapValueToday("SCR_NotInTheTable"));
            // The table holds five scraps.
            Assert.Equal(5, market.numTotalScraps);
            // The ordered changes must not increase: each is at least as large as the next, so the
            // biggest risers come first, and equal neighbours pass.
            List<float> changes = new List<float>(market.marketChangesOrdered.Values);
            for (int i = 1; i < changes.Count; i++)
            {
                Assert.True(changes[i - 1] >= changes[i]);
            }
        }

        /// <summary>
        /// Starting save for three tests: 9 liters of water, three WORLD_1_1 teeth and a FABERGE
        /// tooth, a space egg and a red-fire egg, the Light Sword and Hover owned, and both the
        /// tank and purchase tutorials marked seen.
        /// </summary>
        static void OwnsTheLightSwordWith9Liters(SavedGameManager save)
        {
            save.SetWater(900000);
            save.StoreDragonTeeth(new Dictionary<Tooth, int> { [Tooth.WORLD_1_1] = 3, [Tooth.FABERGE] = 1 });
            save.StoreEggs(new Dictionary<string, int> { ["space"] = 1, ["red-fire"] = 1 });
            StorePowerups(save, PowerUpType.SWORD_LIGHT, PowerUpType.HOVER);
            save.StoreTankTutorialSeen(true);
            save.StorePurchaseTutorialSeen(true);
        }

        /// <summary>
        /// The power-ups a save holds after a run: every tooth's power-up, locked unless owned.
        /// </summary>
        static void StorePowerups(SavedGameManager save, params PowerUpType[] owned)
        {
            // Every power-up that some tooth maps to gets an entry, at BASE when it is listed in
            // owned and LOCKED otherwise. A type in owned that no tooth maps to gets no entry, and
            // two teeth mapping to one type write the same key twice.
            Dictionary<PowerUpType, jPowerUpManager.PowerUpItem> powerups = new Dictionary<PowerUpType, jPowerUpManager.PowerUpItem>();
            foreach (PowerUpType type in save.toothToPowerupDict.Values)
            {
                powerups[type] = new jPowerUpManager.PowerUpItem { PowerUpType = type, ItemLevel = Array.IndexOf(owned, type) >= 0 ? Tier.BASE : Tier.LOCKED };
            }
            // The filled dictionary is stored in a single call.
            save.StorePowerUps(powerups);
        }

        /// <summary>
        /// The lobby's appraiser room as its scene holds it: the room with its shelves, screen, tank, Dave and
        /// speech bubble, the lobby's MainMenu (not started: the lobby is not played here), and the persistent
        /// managers; the shelves hold the ScrapTable's power-ups, teeth and eggs.
        /// </summary>
        class Shop
        {
            /// <summary>
            /// Public so tests can read the room's ink story variables directly.
            /// </summary>
            public AppraiserRoom room;
            /// <summary>
            /// The speech bubble's text mesh, set in Build; Said returns whatever text it holds at
            /// the moment it is read.
            /// </summary>
            SuperTextMesh daveText;

            public string Said
            {
                get { return daveText.text; }
            }

            public static Shop Open(Action<SavedGameManager> saved)
            {
                GameKit.Reset();
                Shop shop = new Shop();
                ScrapTable table = Program.LoadAsset<ScrapTable>("ScrapTable");
                AppraiserShelves shelves = null;
                // The scene is built inside LoadScene's callback, and the shelves come out through
                // the closure for the coroutine below.
                GameKit.LoadScene(() => shelves = shop.Build(table));

                // What a loaded save holds, then the lobby's steps into the room (MainMenu does these).
                SavedGameManager.instance.StoreAppRoomVisits(1);
                // The test's callback runs after the visit count is stored and before the shelves
                // are built, so both the shelves and the new-content check see what it stored.
                saved(SavedGameManager.instance);
                // BuildShelves is a coroutine, and the 15 frames after it give it time to lay out
                // the cabinets before the room reads them.
                shop.room.StartCoroutine(shelves.BuildShelves());
                HostLoop.Run(15);
                // The lobby's entry steps are replayed in order: new content is determined, the
                // screen is set up and the porthole shown, and only then does entering start the
                // dialogue.
                shop.room.DetermineNewContent();
                shop.room.InitScreen();
                shop.room.ShowAppraiserRoomPorthole();
                shop.room.EnterAppraiserRoom();
                // Two seconds let the first line draw, so Said holds it when Open returns.
                HostLoop.RunSeconds(2f);
                return shop;
            }

            AppraiserShelves Build(ScrapTable table)
            {
                // Persistent managers come first: loading, the save (given the ScrapTable
                // directly) and the stock market with the table set on its field.
                FightKit.Wire(GameKit.Add<LoadingManager>("LoadingManager"), slots: 0, live: false);
                SavedGameManager save = GameKit.Add<SavedGameManager>("SavedGameManager");
                save.scrapTable = table;
                GameKit.Set(GameKit.Add<ScrapStockMarket>("ScrapStockMarket"), "scrapTable", table);

                // The room object gets an AudioSource and a SortingGroup, and each child below
                // gets the components its part needs.
                room = GameKit.Add<AppraiserRoom>("AppraiserRoom");
                room.gameObject.AddComponent<AudioSource>();
                room.gameObject.AddComponent<UnityEngine.Rendering.SortingGroup>();
                AppraiserShelves shelves = GameKit.Add<AppraiserShelves>("Shelves", room.transform);
                shelves.gameObject.AddComponent<AudioSource>();
                AppraiserScreen screen = GameKit.Add<AppraiserScreen>("Screen", room.transform);
                AppraiserWaterTank tank = GameKit.Add<AppraiserWaterTank>("WaterTank", room.transform);
                AppraiserDave dave = GameKit.Add<AppraiserDave>("Dave", room.transform);
                dave.gameObject.AddComponent<Animator>();
                AppraiserMarketGraph graph = GameKit.Add<AppraiserMarketGraph>("MarketGraph", room.transform);
                // The bubble's text mesh is hooked to the bubble's undrawn handler and to the
                // room's STMEvent and TextComplete, which carry drawn text events back into the
                // room's dialogue.
                SpeechBubble bubble = FightKit.Wire(GameKit.Add<SpeechBubble>("SpeechBubble", room.transform), slots: 0, live: false);
                daveText = bubble.textMesh;
                daveText.onUndrawnEvent = bubble.OnUndrawn;
                daveText.customEvent = room.STMEvent;
                daveText.onCompleteEvent = room.TextComplete;

                // MainMenu is added disabled and only wired, so the shelves and the room can
                // reference it without the lobby running.
                MainMenu mainMenu = GameKit.Add<MainMenu>("MainMenu");
                mainMenu.enabled = false;
                GameKit.Set(mainMenu, "appraiserRoom", room);
                FightKit.Wire(mainMenu, slots: 0, live: false);

                // The room reads its dialogue from the Ink/AppraiserRoom resource.
                GameKit.Set(room, "inkJSON", Resources.Load<TextAsset>("Ink/AppraiserRoom"));
                GameKit.Set(room, "speechBubble", bubble);
                GameKit.Set(room, "dave", dave);
                GameKit.Set(room, "marketGraph", graph);
                GameKit.Set(room, "waterTank", tank);
                GameKit.Set(room, "screen", screen);
                FightKit.Wire(room, slots: 0, live: false);

                GameKit.Set(shelves, "screen", screen);
                GameKit.Set(shelves, "mainMenu", mainMenu);
                GameKit.Set(shelves, "scrapTable", table);
                GameKit.Set(shelves, "cabinetPrefab", Lobby.Art<tk2dSprite>("Cabinet").gameObject);
                GameKit.Set(shelves, "shelfPrefab", Lobby.Art<tk2dSprite>("Shelf").gameObject);
                GameKit.Set(shelves, "scrapPrefab", Lobby.Art<AppraiserScrap>("Scrap").gameObject);
                // Page one of the power-up cabinet holds one sprite per ScrapTable power-up, each
                // stamped with that entry's type, while pages two and three share one empty array.
                AppraiserShelves.PowerupCabinetData powerups = new AppraiserShelves.PowerupCabinetData();
                powerups.powerupsPg1 = table.powerupList.ConvertAll(data => Lobby.Art<AppraiserPowerup>(data.displayName, p => p.powerupType = data.powerupType)).ToArray();
                powerups.powerupsPg2 = powerups.powerupsPg3 = new AppraiserPowerup[0];
                // Teeth and eggs follow the same pattern, keyed by tooth type and egg type.
                AppraiserShelves.TeethCabinetData teeth = new AppraiserShelves.TeethCabinetData();
                teeth.teeth = table.toothList.ConvertAll(data => Lobby.Art<AppraiserTooth>(data.displayName, t => t.toothType = data.toothType)).ToArray();
                AppraiserShelves.EggCabinetData eggs = new AppraiserShelves.EggCabinetData();
                eggs.eggs = table.eggList.ConvertAll(data => Lobby.Art<AppraiserEgg>(data.displayName, e => e.dragon = data.eggType)).ToArray();
                // Scraps get only a page count of 3, and costumes get an empty cabinet.
                AppraiserShelves.SimpleCabinetData scraps = new AppraiserShelves.SimpleCabinetData();
                scraps.numPages = 3;
                GameKit.Set(shelves, "powerupCabinatData", powerups);
                GameKit.Set(shelves, "teethCabinetData", teeth);
                GameKit.Set(shelves, "eggsCabinetData", eggs);
                GameKit.Set(shelves, "scrapsCabinetData", scraps);
                GameKit.Set(shelves, "costumesCabinetData", new AppraiserShelves.SimpleCabinetData());
                FightKit.Wire(shelves, slots: 0, live: false);

                GameKit.Set(screen, "scrapTable", table);
                GameKit.Set(screen, "appraiserRoom", room);
                GameKit.Set(screen, "marketGraph", graph);
                GameKit.Set(screen, "shelves", shelves);
                GameKit.Set(screen, "waterTank", tank);
                // Each item row's transform is the parent of the first of five labelled sprites
                // made under the screen.
                GameKit.Set(screen, "topItemsTransform", Lobby.Labelled<tk2dSprite>(screen.transform, "TopItems", 5)[0].transform.parent);
                GameKit.Set(screen, "bottomItemsTransform", Lobby.Labelled<tk2dSprite>(screen.transform, "BottomItems", 5)[0].transform.parent);
                // Each cost display gets two labelled sprites.
                foreach (string costs in new[] { "eggCostSprites", "toothCostSprites", "tankEggCostSprites", "tankToothCostSprites" })
                {
                    GameKit.Set(screen, costs, Lobby.Labelled<tk2dSprite>(screen.transform, costs, 2));
                }
                FightKit.Wire(screen, slots: 0, live: false);

                GameKit.Set(tank, "scrapTable", table);
                GameKit.Set(tank, "screen", screen);
                // The tank's level table comes from Lobby.TankLevels for the same ScrapTable; the
                // tank test's first-level costs of 500000 water, one tooth and one egg are read
                // from it.
                GameKit.Set(tank, "upgradeData", Lobby.TankLevels(table));
                GameKit.Set(tank, "upgradeSwipeSFX", new AudioClip());
                FightKit.Wire(tank, slots: 0, live: false);
                FightKit.Wire(dave, slots: 0, live: false);
                FightKit.Wire(graph, slots: 0, live: false);
                return shelves;
            }

            /// <summary>
            /// Dave's lines wait for Confirm: this moves on to the next one.
            /// </summary>
            public void Next()
            {
                GameKit.Press("Confirm");
                // The 1.5 seconds let the next line draw before the caller reads it.
                HostLoop.RunSeconds(1.5f);
            }

            /// <summary>
            /// Pushes the stick one step left or right: in the room to the tank, Dave or the shelves; on the
            /// shelves to the next slot.
            /// </summary>
            public void Move(float direction)
            {
                GameKit.Push("Move Horizontal", direction);
                // Two seconds cover the move of the selection before the next read.
                HostLoop.RunSeconds(2f);
            }

            /// <summary>
            /// Holds Confirm for the given seconds, releases it, then runs one more frame so the
            /// release is seen before the caller goes on.
            /// </summary>
            public void HoldConfirm(float seconds)
            {
                GameKit.Player.HostHold("Confirm", true);
                HostLoop.RunSeconds(seconds);
                GameKit.Player.HostHold("Confirm", false);
                HostLoop.Run(1);
            }
        }
    }
}
