using PathologicalGames;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class EnemyTests : GameTest
    {
        const string LEVEL = "World-1";

        // Stan in a world 1 run, a shield among his power-ups, with the level's pool and the persistent pool of kill scraps.
        static void StartRun(Transform killScrap, params Transform[] levelPrefabs)
        {
            GameKit.LoadScene(() =>
            {
                FightKit.BuildRun(false, PowerUpType.SHIELD);
                Object.FindObjectOfType<jSpawnMangager>().LevelName = LEVEL;
                SpawnPool level = GameKit.Add<SpawnPool>(LEVEL);
                level.prefabList.AddRange(levelPrefabs);
                SpawnPool persistent = GameKit.Add<SpawnPool>("Persistent");
                persistent.prefabList.Add(killScrap);
            });
            FightKit.Ready();
        }

        static Transform KillScrap()
        {
            GameObject scrap = HostLoop.CreatePrefab("KillScrap");
            scrap.AddComponent<tk2dSprite>().SetSprite("SCR_BlackChunks");
            scrap.AddComponent<Rigidbody>();
            scrap.AddComponent<BoxCollider>();
            FightKit.Wire(scrap.AddComponent<j2DScraps>());
            return scrap.transform;
        }

        // A walker as its stage prefab holds it: the body that hurts, and the smash box on top.
        static Transform EnemyPrefab(string name, Transform killScrap)
        {
            GameObject enemy = HostLoop.CreatePrefab(name);
            enemy.AddComponent<Rigidbody>();
            enemy.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 4f);
            enemy.AddComponent<jSpawnableItem>();
            enemy.AddComponent<tk2dAnimatedSprite>();
            enemy.AddComponent<jEnemy>().IdleAnim = "Idle";
            GameObject top = GameKit.Child("SmashBox", enemy.transform);
            top.transform.localPosition = new Vector3(0f, 4f, 0f);
            top.AddComponent<BoxCollider>().isTrigger = true;
            FightKit.Wire(top.AddComponent<jEnemySmashBox>(), 1, leaveEmpty: new[] { "prefabParent", "spawnableItem", "followHitboxCollider", "explodeParticles", "explosionPrefab" });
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
            // An enemy with only the generic kill scraps set drops generic ones alone.
            Transform plain = EnemyPrefab("Plain Walker", scrap);
            GameKit.Set(plain.GetComponentInChildren<jEnemySmashBox>(), "genericKillScrapPrefabs", new[] { scrap });
            GameKit.Set(plain.GetComponentInChildren<jEnemySmashBox>(), "killScrapPrefabs", new Transform[0]);
            StartRun(scrap, EnemyPrefab("Walker", scrap), plain);
            Transform enemy = PoolManager.Pools[LEVEL].Spawn("Walker", new Vector3(0f, -4f, 0f), Quaternion.identity);
            bool exploded = false;
            enemy.GetComponentInChildren<jEnemySmashBox>().OnExplode += () => exploded = true;

            jCharInterface.instance._rigidbody.velocity = Vector3.down * 10f;
            HostLoop.Run(2);

            Assert.True(exploded);
            Assert.True((bool)FightKit.Get(jCharInterface.instance.movement, "m_bTriggerBounce"));
            Assert.False(enemy.gameObject.activeSelf);
            Assert.Equal(1, jCharInterface.instance.enemyKills);
            Assert.Equal(jCharInterface.instance.maxHP, jCharInterface.instance.myHP);
            Assert.True(Object.FindObjectsOfType<j2DScraps>().Length >= 4);

            int scraps = Object.FindObjectsOfType<j2DScraps>().Length;
            PoolManager.Pools[LEVEL].Spawn("Plain Walker", new Vector3(300f, -4f, 0f), Quaternion.identity).GetComponentInChildren<jEnemySmashBox>().Explode();
            Assert.True(Object.FindObjectsOfType<j2DScraps>().Length >= scraps + 4);
        }

        [Fact]
        public void A_rising_hero_passes_through_and_stun_or_knock_down_enemies_survive_the_stomp()
        {
            GameKit.Reset();
            Transform scrap = KillScrap();
            Transform stunner = EnemyPrefab("Stunner", scrap);
            stunner.GetComponentInChildren<jEnemySmashBox>().StunOnHit = true;
            Transform tough = EnemyPrefab("Tough", scrap);
            tough.GetComponentInChildren<jEnemySmashBox>().DieOnSmash = false;
            tough.GetComponentInChildren<jEnemySmashBox>().KnockMeDown = true;
            Transform brute = EnemyPrefab("Brute", scrap);
            brute.GetComponentInChildren<jEnemySmashBox>().DieOnSmash = false;
            brute.GetComponentInChildren<jEnemySmashBox>().HitPoints = 2;
            StartRun(scrap, EnemyPrefab("Walker", scrap), stunner, tough, brute);
            Rigidbody hero = jCharInterface.instance._rigidbody;
            hero.isKinematic = true;

            Transform walker = PoolManager.Pools[LEVEL].Spawn("Walker", new Vector3(0f, -4f, 0f), Quaternion.identity);
            hero.velocity = Vector3.up * 10f;
            HostLoop.Run(2);
            Assert.True(walker.gameObject.activeSelf);
            PoolManager.Pools[LEVEL].Despawn(walker);

            hero.velocity = Vector3.down * 10f;
            jEnemy stunned = PoolManager.Pools[LEVEL].Spawn("Stunner", new Vector3(0f, -4f, 0f), Quaternion.identity).GetComponent<jEnemy>();
            HostLoop.Run(2);
            Assert.True(stunned.gameObject.activeSelf);
            Assert.True(stunned.StunTime > 1.5f);
            Assert.Equal(1, jCharInterface.instance.comboCounter);
            PoolManager.Pools[LEVEL].Despawn(stunned.transform);

            jEnemy knocked = PoolManager.Pools[LEVEL].Spawn("Tough", new Vector3(0f, -4f, 0f), Quaternion.identity).GetComponent<jEnemy>();
            HostLoop.Run(2);
            Assert.True(knocked.gameObject.activeSelf);
            Assert.True(knocked.knockedDown);
            Assert.Equal(1, jCharInterface.instance.enemyKills);
            Assert.Equal(jCharInterface.instance.maxHP, jCharInterface.instance.myHP);
            PoolManager.Pools[LEVEL].Despawn(knocked.transform);

            // An enemy with two hit points survives the first stomp and explodes on the second.
            Transform hit = PoolManager.Pools[LEVEL].Spawn("Brute", new Vector3(0f, -4f, 0f), Quaternion.identity);
            HostLoop.Run(2);
            Assert.True(hit.gameObject.activeSelf);
            hit.position = new Vector3(0f, -100f, 0f);
            HostLoop.Run(1);
            hit.position = new Vector3(0f, -4f, 0f);
            HostLoop.Run(2);
            Assert.False(hit.gameObject.activeSelf);
        }

        [Fact]
        public void Ron_swallows_the_hero_holds_him_in_its_mouth_and_fires_him_on_jump()
        {
            GameKit.Reset();
            StartRun(KillScrap());
            GameObject ron = new GameObject("Ron");
            ron.transform.position = new Vector3(0f, 50f, 0f);
            ron.AddComponent<AudioSource>();
            ron.AddComponent<BoxCollider>().isTrigger = true;
            Animator animator = GameKit.Add<Animator>("Head", ron.transform);
            animator.runtimeAnimatorController = new RuntimeAnimatorController();
            foreach (string state in new[] { "Idle", "Enter", "Exit" })
            {
                animator.runtimeAnimatorController.HostAddState(state, 1f);
            }
            ron.AddComponent<Ron>();
            HostLoop.Run(2);

            ron.transform.position = Vector3.zero;
            HostLoop.Run(2);
            Assert.True(Ron.inARon);
            Assert.Equal(BlockCollisionsType.BlockAllButScraps, jCharInterface.instance.blockCollisionsType);
            ron.transform.position = new Vector3(30f, 5f, 0f);
            HostLoop.RunSeconds(1f);
            Assert.Equal(ron.transform.position, jCharInterface.instance.transform.position);

            GameKit.Press("Jump", 40);
            Assert.False(Ron.inARon);
            Assert.True((bool)FightKit.Get(jCharInterface.instance.movement, "shotFromRon"));
            Assert.Equal(ron.transform.forward.x * 100f, ((Vector2)FightKit.Get(jCharInterface.instance.movement, "m_fFireFroce")).x, 3);
            Assert.Equal(BlockCollisionsType.None, jCharInterface.instance.blockCollisionsType);
        }

        [Fact]
        public void Ms_figgins_throws_her_ball_and_the_ball_the_hero_kicks_blows_up_an_enemy()
        {
            GameKit.Reset();
            Transform scrap = KillScrap();
            GameObject ball = HostLoop.CreatePrefab("FigginsBall");
            ball.AddComponent<Rigidbody>();
            BoxCollider ballBox = ball.AddComponent<BoxCollider>();
            ballBox.isTrigger = true;
            ballBox.size = new Vector3(10f, 10f, 10f);
            ball.AddComponent<tk2dSprite>();
            tk2dSpriteAnimation clips = ScriptableObject.CreateInstance<tk2dSpriteAnimation>();
            clips.clips.Add(new tk2dSpriteAnimationClip { name = "FigginsBallSpikes", frames = new tk2dSpriteAnimationFrame[8], wrapMode = tk2dSpriteAnimationClip.WrapMode.Once });
            ball.AddComponent<tk2dSpriteAnimator>().Library = clips;
            FightKit.Wire(ball.AddComponent<FigginsBall>());
            GameObject figgins = HostLoop.CreatePrefab("MsFiggins");
            GameKit.Add<tk2dAnimatedSprite>("Sprite", figgins.transform);
            FightKit.Wire(figgins.AddComponent<MsFiggins>());
            GameKit.Set(figgins.GetComponent<MsFiggins>(), "ballPrefab", ball);
            StartRun(scrap, EnemyPrefab("Walker", scrap), figgins.transform, ball.transform);
            jCharInterface.instance._rigidbody.isKinematic = true;

            PoolManager.Pools[LEVEL].Spawn("MsFiggins", new Vector3(150f, 0f, 0f), Quaternion.identity);
            HostLoop.Run(5);
            FigginsBall thrown = Object.FindObjectOfType<FigginsBall>();
            Assert.NotNull(thrown);
            Assert.True(thrown.GetComponent<Rigidbody>().velocity.x < 0f);

            thrown.transform.position = jCharInterface.instance.transform.position;
            HostLoop.RunSeconds(0.5f);
            Assert.True(((MeshRenderer)FightKit.Get(thrown, "leftEye")).enabled);

            Transform walker = PoolManager.Pools[LEVEL].Spawn("Walker", thrown.transform.position, Quaternion.identity);
            HostLoop.Run(5);
            Assert.False(walker.gameObject.activeSelf);
            Assert.Equal(1, jCharInterface.instance.enemyKills);
        }

        [Fact]
        public void Brant_s_bullets_hurt_the_hero_and_a_shield_sends_them_back_to_blow_brant_up()
        {
            GameKit.Reset();
            Transform scrap = KillScrap();
            GameObject bullet = HostLoop.CreatePrefab("BrantBullet");
            bullet.AddComponent<Rigidbody>();
            bullet.AddComponent<BoxCollider>().isTrigger = true;
            FightKit.Wire(bullet.AddComponent<jEnemy>(), 0);
            FightKit.Wire(bullet.AddComponent<BrantBullet>());
            Transform brant = EnemyPrefab("Brant", scrap);
            brant.GetComponent<Rigidbody>().useGravity = false;
            brant.gameObject.AddComponent<AudioSource>();
            tk2dSpriteAnimation clips = ScriptableObject.CreateInstance<tk2dSpriteAnimation>();
            clips.clips.Add(new tk2dSpriteAnimationClip { name = "Brant_Shoot", frames = new tk2dSpriteAnimationFrame[8], wrapMode = tk2dSpriteAnimationClip.WrapMode.Once });
            brant.GetComponent<tk2dAnimatedSprite>().Animator.Library = clips;
            Brant shooter = FightKit.Wire(brant.gameObject.AddComponent<Brant>());
            GameKit.Set(shooter, "bulletPrefab", bullet);
            GameKit.Set(shooter, "colliders", new[] { brant.GetComponent<BoxCollider>() });
            StartRun(scrap, brant, bullet.transform);
            jCharInterface.instance._rigidbody.isKinematic = true;

            Transform spawned = PoolManager.Pools[LEVEL].Spawn("Brant", new Vector3(150f, 0f, 0f), Quaternion.identity);
            HostLoop.RunSeconds(6f);
            Assert.Equal(9, jCharInterface.instance.myHP);

            jPowerUpManager.instance.SetPowerUp(PowerUpType.SHIELD, true, 100f);
            HostLoop.RunSeconds(6f);
            Assert.False(spawned.gameObject.activeSelf);
            Assert.Equal(9, jCharInterface.instance.myHP);
            Assert.True(jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.SHIELD));
        }

        // Ensign as its stage prefab holds it: the drifting sprite, the speech bubble, and the
        // enemy body with its smash box, its insults in the story shipped beside the game.
        static Transform EnsignPrefab(Transform killScrap)
        {
            GameObject root = HostLoop.CreatePrefab("Ensign");
            root.AddComponent<Rigidbody>();
            root.AddComponent<AudioSource>();
            GameObject drift = GameKit.Child("Drift", root.transform);
            GameObject sprite = GameKit.Child("Sprite", drift.transform);
            sprite.AddComponent<tk2dAnimatedSprite>();
            sprite.AddComponent<UnityEngine.Rendering.SortingGroup>();
            GameObject bubble = GameKit.Child("SpeechBubble", root.transform);
            SpeechBubble speech = FightKit.Wire(bubble.AddComponent<SpeechBubble>());
            GameKit.Add<Sorting>("Sorting", bubble.transform);
            GameObject body = GameKit.Child("Enemy", root.transform);
            BoxCollider hitBox = body.AddComponent<BoxCollider>();
            FightKit.Wire(body.AddComponent<jEnemy>(), 0);
            GameObject top = GameKit.Child("SmashBox", body.transform);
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
