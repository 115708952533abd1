/*
 * Tests HUD pieces on the run scene that RunScene.Build makes: the water label and the HP heart,
 * the skydive checklist, and the pacifist heart on the head sequence meter. Checklist builds a
 * switched-off checklist with three slots and a world 1 dragon list, sets its private fields by
 * reflection and switches it on. The checklist test reads the private slot array back by
 * reflection to check labels, slide positions and check alpha after the host loop runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Game
{
    public class HudTests : GameTest
    {
        // G16
        [Fact]
        public void The_HUD_shows_the_run_water_in_litres_and_the_heart_for_the_HP()
        {
            RunScene.Build();
            jUIControl.UI_HUD hud = jUIControl.m_Instance.HUD;

            // The asserted label, 12.35L, is this 1234500 shown in litres to two places.
            BillOfSale.instance.AddToScore(1234500, true, true);
            RunScene.Player.myHP = 6;
            // RegainHP gives back one HP, so 6 becomes 7, which the heart shows as frame
            // heartFillNC0004.
            RunScene.Player.RegainHP();
            HostLoop.Run(1);

            Assert.Equal("12.35L", hud.lblScore.text);
            Assert.Equal(7, RunScene.Player.myHP);
            Assert.Equal("heartFillNC0004", hud.heartStandaloneSprite.CurrentSprite.name);

            // SetHP is checked without running a frame: the sprite and the red colour change at
            // once.
            hud.SetHP(0);
            Assert.Equal("heartFillNC0011", hud.heartStandaloneSprite.CurrentSprite.name);
            Assert.Equal(Color.red, hud.heartStandaloneSprite.color);
        }

        [Fact]
        public void The_skydive_checklist_slides_in_the_world_dragons_and_ticks_owned_teeth_then_slides_out()
        {
            SkydiveChecklist checklist = null;
            // The builder callback runs while the scene is built, so checklist is set once Build
            // returns.
            RunScene.Build(false, player => checklist = Checklist(), PowerUpType.SWORD_LIGHT);
            // The HUD's own checklist is replaced so ShowSkydiveChecklist drives the one built
            // here.
            jUIControl.m_Instance.HUD.skydiveChecklist = checklist;
            SkydiveChecklist.ChecklistSlot[] slots = (SkydiveChecklist.ChecklistSlot[])typeof(SkydiveChecklist)
                .GetField("checklistSlots", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(checklist);
            // Owning the WORLD_1_2 tooth is what ticks the Molar Dragon slot.
            RunScene.PowerUps.GiveTooth(jPowerUpManager.DragonToothType.WORLD_1_2);

            jUIControl.m_Instance.ShowSkydiveChecklist(1, true);
            // 2.5 seconds lets the slide-in finish, so every slot sits at x 0.
            HostLoop.RunSeconds(2.5f);

            // Slot 0 holds the last dragon of the world's list.
            Assert.Equal(new[] { "Molar Dragon", "Fang Dragon", "Third Dragon" }, System.Array.ConvertAll(slots, s => s.label.text));
            Assert.All(slots, s => Assert.Equal(0f, s.transform.localPosition.x));
            // Check alpha 1 marks a ticked slot and 0 an unticked one.
            Assert.Equal(new[] { 1f, 1f, 0f }, System.Array.ConvertAll(slots, s => s.checkSprite.color.a));

            jUIControl.m_Instance.HideSkydiveChecklist();
            HostLoop.RunSeconds(2f);
            // 170 is the slid-out x of every slot.
            Assert.All(slots, s => Assert.Equal(170f, s.transform.localPosition.x));
        }

        [Fact]
        public void The_pacifist_heart_heals_a_hurt_player_and_pays_water_at_full_health()
        {
            HeadSequenceMeter meter = null;
            RunScene.Build(false, player =>
            {
                // The meter gets a PacifistHeart image with a RectTransform and an AudioSource,
                // and a Sparkles particle system under the heart.
                meter = GameKit.Add<HeadSequenceMeter>("HeadSequenceMeter");
                Image heart = GameKit.Add<Image>("PacifistHeart", meter.transform);
                heart.gameObject.AddComponent<RectTransform>();
                heart.gameObject.AddComponent<AudioSource>();
                GameKit.Add<ParticleSystem>("Sparkles", heart.transform);
                GameKit.Set(meter, "pacifistHeart", heart);
            });

            // A hurt player at 4 HP is healed by one, to 5.
            RunScene.Player.myHP = 4;
            meter.DoPacifistHeart();
            HostLoop.RunSeconds(4f);
            Assert.Equal(5, RunScene.Player.myHP);

            // At full health the heart pays water instead; 50000 is the asserted amount.
            RunScene.Player.myHP = RunScene.Player.maxHP;
            meter.DoPacifistHeart();
            HostLoop.RunSeconds(4f);
            Assert.Equal(50000, RunScene.Player.water);
        }

        static SkydiveChecklist Checklist()
        {
            // Built switched off so its Awake sees the dragon list and slots already set.
            GameObject go = new GameObject("SkydiveChecklist");
            go.SetActive(false);
            SkydiveChecklist checklist = go.AddComponent<SkydiveChecklist>();
            // The list runs Third, Fang, Molar, while the test expects the slots in the reverse
            // order.
            List<SkydiveChecklist.ChecklistDragon> world1 = new List<SkydiveChecklist.ChecklistDragon>
            {
                new SkydiveChecklist.ChecklistDragon { toothType = jPowerUpManager.DragonToothType.WORLD_1_3, displayName = "Third Dragon" },
                new SkydiveChecklist.ChecklistDragon { toothType = jPowerUpManager.DragonToothType.WORLD_1_1, displayName = "Fang Dragon" },
                new SkydiveChecklist.ChecklistDragon { toothType = jPowerUpManager.DragonToothType.WORLD_1_2, displayName = "Molar Dragon" }
            };
            GameKit.Set(checklist, "checklistDragonsPerWorld", new List<SkydiveChecklist.ChecklistDragonList> { new SkydiveChecklist.ChecklistDragonList { list = world1 } });
            // Three slots, each a child with a Check sprite and a Label.
            SkydiveChecklist.ChecklistSlot[] slots = new SkydiveChecklist.ChecklistSlot[3];
            for (int i = 0; i < slots.Length; i++)
            {
                Transform slot = GameKit.Child("Slot " + i, go.transform).transform;
                slots[i] = new SkydiveChecklist.ChecklistSlot
                {
                    transform = slot,
                    checkSprite = GameKit.Add<SpriteRenderer>("Check", slot),
                    label = GameKit.Add<UILabel>("Label", slot)
                };
            }
            GameKit.Set(checklist, "checklistSlots", slots);
            // Switching on last wakes the checklist with everything in place.
            go.SetActive(true);
            return checklist;
        }
    }
}
