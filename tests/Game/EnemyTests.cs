using PathologicalGames;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class EnemyTests
    {
        const string LEVEL = "World-1";

        // Stan in a world 1 run with the level's pool and the persistent pool of kill scraps.
        static void StartRun(Transform killScrap, params Transform[] levelPrefabs)
        {
            GameKit.LoadScene(() =>
            {
                FightKit.BuildRun(1);
                Object.FindObjectOfType<jSpawnMangager>().LevelName = LEVEL;
                SpawnPool level = GameKit.Add<SpawnPool>(LEVEL);
                level.prefabList.AddRange(levelPrefabs);
                SpawnPool persistent = GameKit.Add<SpawnPool>("Persistent");
                persistent.prefabList.Add(killScrap);
                GameKit.Add<BoxCollider>("HitBox", Object.FindObjectOfType<jCharHitbox>().transform.parent).isTrigger = true;
            });
            FightKit.Ready();
        }

        static Transform KillScrap()
        {
            GameObject scrap = HostLoop.CreatePrefab("KillScrap");
            scrap.AddComponent<Rigidbody>();
            scrap.AddComponent<BoxCollider>();
            FightKit.Wire(scrap.AddComponent<j2DScraps>());
            return scrap.transform;
        }

        // A walker as its stage prefab holds it: the body that hurts, and the smash box on top.
        static Transform EnemyPrefab(string name, Transform killScrap)
        {
            GameObject enemy = HostLoop.CreatePrefab(name);
            enemy.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 4f);
            enemy.AddComponent<jSpawnableItem>();
            enemy.AddComponent<tk2dAnimatedSprite>();
            enemy.AddComponent<jEnemy>().IdleAnim = "Idle";
            GameObject top = new GameObject("SmashBox");
            top.transform.SetParent(enemy.transform, false);
            top.transform.localPosition = new Vector3(0f, 4f, 0f);
            top.AddComponent<BoxCollider>().isTrigger = true;
            FightKit.Wire(top.AddComponent<jEnemySmashBox>(), 1, "prefabParent", "spawnableItem", "followHitboxCollider", "explodeParticles", "explosionPrefab");
            GameKit.Set(top.GetComponent<jEnemySmashBox>(), "genericKillScrapPrefabs", new Transform[0]);
            GameKit.Set(top.GetComponent<jEnemySmashBox>(), "killScrapPrefabs", new[] { killScrap });
            return enemy.transform;
        }

        // G12
        [Fact]
        public void Falling_onto_an_enemy_s_smash_box_bounces_the_hero_and_explodes_it_into_kill_scraps()
        {
            GameKit.Reset();
            Transform scrap = KillScrap();
            StartRun(scrap, EnemyPrefab("Walker", scrap));
            Transform enemy = PoolManager.Pools[LEVEL].Spawn("Walker", new Vector3(0f, -4f, 0f), Quaternion.identity);
            bool exploded = false;
            enemy.GetComponentInChildren<jEnemySmashBox>().OnExplode += () => exploded = true;

            jCharInterface.instance._rigidbody.velocity = Vector3.down * 10f;
            HostLoop.Run(2);

            Assert.True(exploded);
            Assert.False(enemy.gameObject.activeSelf);
            Assert.Equal(1, jCharInterface.instance.enemyKills);
            Assert.Equal(jCharInterface.instance.maxHP, jCharInterface.instance.myHP);
            Assert.True(Object.FindObjectsOfType<j2DScraps>().Length >= 4);
        }
    

        // Ensign as its stage prefab holds it: the drifting sprite, the speech bubble, and the
        // enemy body with its smash box, its insults in the story shipped beside the game.
        static Transform EnsignPrefab(Transform killScrap)
        {
            GameObject root = HostLoop.CreatePrefab("Ensign");
            root.AddComponent<Rigidbody>();
            root.AddComponent<AudioSource>();
            GameObject drift = new GameObject("Drift");
            drift.transform.SetParent(root.transform, false);
            GameObject sprite = new GameObject("Sprite");
            sprite.transform.SetParent(drift.transform, false);
            sprite.AddComponent<tk2dAnimatedSprite>();
            sprite.AddComponent<UnityEngine.Rendering.SortingGroup>();
            GameObject bubble = new GameObject("SpeechBubble");
            bubble.transform.SetParent(root.transform, false);
            SpeechBubble speech = FightKit.Wire(bubble.AddComponent<SpeechBubble>());
            GameObject sorting = new GameObject("Sorting");
            sorting.transform.SetParent(bubble.transform, false);
            sorting.AddComponent<Sorting>();
            GameObject body = new GameObject("Enemy");
            body.transform.SetParent(root.transform, false);
            BoxCollider hitBox = body.AddComponent<BoxCollider>();
            FightKit.Wire(body.AddComponent<jEnemy>(), 0);
            GameObject top = new GameObject("SmashBox");
            top.transform.SetParent(body.transform, false);
            BoxCollider smashBox = top.AddComponent<BoxCollider>();
            smashBox.isTrigger = true;
            jEnemySmashBox smash = top.AddComponent<jEnemySmashBox>();
            smash.DieOnSmash = false;
            GameKit.Set(smash, "killScrapPrefabs", new[] { killScrap });
            GameKit.Set(smash, "genericKillScrapPrefabs", new Transform[0]);
            Ensign ensign = root.AddComponent<Ensign>();
            GameKit.Set(ensign, "speechBubble", speech);
            GameKit.Set(ensign, "hitBox", hitBox);
            GameKit.Set(ensign, "smashBox", smashBox);
            GameKit.Set(ensign, "inkJSON", Resources.Load<TextAsset>("Ink/Ensign"));
            ensign.driftTweenTransform = drift.transform;
            return root.transform;
        }

        [Fact]
        public void Ensign_insults_the_hero_from_its_story_and_three_bounces_defeat_it_for_the_trophy()
        {
            GameKit.Reset();
            Transform scrap = KillScrap();
            StartRun(scrap, EnsignPrefab(scrap));
            GameKit.Add<ServicesInterface>("ServicesInterface");
            HostLoop.Run(1);
            Transform ensign = PoolManager.Pools[LEVEL].Spawn("Ensign", new Vector3(100f, 0f, 0f), Quaternion.identity);
            SpeechBubble bubble = ensign.GetComponentInChildren<SpeechBubble>();

            string said = null;
            for (int i = 0; i < 600 && said == null; i++)
            {
                HostLoop.Step();
                if (bubble.speaking)
                {
                    said = bubble.textMesh.text;
                }
            }
            Assert.Equal("Look who's running on my dragon. Slow and sweaty.", said);

            jEnemy enemy = ensign.GetComponentInChildren<jEnemy>();
            for (int i = 0; i < 3; i++)
            {
                enemy.BounceHappened();
                HostLoop.Run(10);
            }
            HostLoop.RunSeconds(3f);

            Assert.Contains(Achievement.KILL_ENSIGN, SavedGameManager.instance.GetAchievements());
        }
    }
}
