/*
 * Tests the combo counter and water scoring on the built run scene. ComboLogic calls stand for
 * hits, and the asserts read the HUD labels, Stan's HP and combo records, and the saved
 * achievements. BillOfSale.AddToScore multiplies water by the current combo and counts it up over
 * frames, unless asked to add it at once. WaterTextFormater turns amounts into the label text.
 */
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class ComboTests : GameTest
    {
        // G15
        [Fact]
        public void Each_combo_step_shows_on_the_HUD_multiplies_the_water_and_heals_from_five_on()
        {
            RunScene.Build();
            jUIControl.UI_HUD hud = jUIControl.m_Instance.HUD;
            // HP starts at 3 so the heal at the fifth step shows as 4.
            RunScene.Player.myHP = 3;

            // Five enemies hit in one jump, a frame apart, as the hit box reports them.
            for (int i = 0; i < 5; i++)
            {
                RunScene.Player.ComboLogic();
                HostLoop.Run(1);
            }

            Assert.Equal("5", hud.ComboMultLabel.text);
            Assert.Equal("comboMeterR.0001", hud.comboSprite.spriteName);
            Assert.Equal(4, RunScene.Player.myHP);
            Assert.Equal(5, RunScene.Player.bestCombo);

            // With the combo at 5, adding 1000 banks 5000, which the label shows as 0.05L.
            BillOfSale.instance.AddToScore(1000);
            HostLoop.Run(2);
            Assert.Equal(5000, RunScene.Player.water);
            Assert.Equal("0.05L", hud.lblScore.text);

            // Resetting zeroes the counter but keeps 5 as the max combo.
            RunScene.Player.ResetCombo();
            Assert.Equal(0, RunScene.Player.comboCounter);
            Assert.Equal(5, RunScene.Player.maxCombo);
        }

        [Fact]
        public void A_disabled_combo_or_a_dead_player_counts_nothing_and_a_55_combo_unlocks_its_achievement_once()
        {
            RunScene.Build();
            // A disabled combo and a player at 0 HP each leave the counter at 0.
            RunScene.Player.SetComboEnable(false);
            RunScene.Player.ComboLogic();
            Assert.Equal(0, RunScene.Player.comboCounter);

            RunScene.Player.SetComboEnable(true);
            RunScene.Player.myHP = 0;
            RunScene.Player.ComboLogic();
            Assert.Equal(0, RunScene.Player.comboCounter);

            RunScene.Player.myHP = RunScene.Player.maxHP;
            // 56 steps pass 55 and then go one beyond it, and Assert.Single checks that MULT_55 is
            // stored exactly once.
            for (int i = 0; i < 56; i++)
            {
                RunScene.Player.ComboLogic();
            }
            Assert.Equal(56, RunScene.Player.comboCounter);
            Assert.Single(SavedGameManager.instance.GetAchievements(), Achievement.MULT_55);
        }

        [Fact]
        public void The_bill_of_sale_counts_water_up_faster_for_bigger_amounts_and_unlocks_WATER_800_once()
        {
            RunScene.Build();
            // 250000 reaches 100000 after one frame and finishes two frames later, when the count
            // stops.
            BillOfSale.instance.AddToScore(250000, false, true);
            HostLoop.Run(1);
            Assert.Equal(100000, RunScene.Player.water);
            Assert.True(BillOfSale.instance.doingCount);
            HostLoop.Run(2);
            Assert.Equal(250000, RunScene.Player.water);
            Assert.False(BillOfSale.instance.doingCount);

            BillOfSale.instance.AddToScore(400000, false, true);
            // Cancelling lands the rest of the count at once: 250000 + 400000 = 650000.
            BillOfSale.instance.CancelBillOfSale();
            Assert.Equal(650000, RunScene.Player.water);

            // The first flag set to true adds at once with no count: 80000000 on top of 650000.
            BillOfSale.instance.AddToScore(80000000, true, true);
            Assert.Equal(80650000, RunScene.Player.water);
            BillOfSale.instance.AddToScore(1000, true, true);
            // Adding 1000 more past the threshold does not store a second WATER_800.
            Assert.Single(SavedGameManager.instance.GetAchievements(), Achievement.WATER_800);
        }

        [Fact]
        public void Water_text_picks_its_decimals_by_size()
        {
            // 0.004 gets three decimals and 2.5 gets two. The flags switch to a rounded two
            // decimals, to mL with one decimal, or to a grouped whole number.
            Assert.Equal("0.004L", BillOfSale.WaterTextFormater(0.004f));
            Assert.Equal("0.00L", BillOfSale.WaterTextFormater(0.004f, true));
            Assert.Equal("2.50L", BillOfSale.WaterTextFormater(2.5f));
            Assert.Equal("150.0mL", BillOfSale.WaterTextFormater(150f, false, true));
            Assert.Equal("1,234", BillOfSale.WaterTextFormater(1234f, false, false, true));
        }
    }
}
