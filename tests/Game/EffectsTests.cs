/*
 * Runs small visual scripts inside built scenes and checks their effect after a set time:
 * rotation, UV scrolling, fading, following, sorting by depth, particle self-destruction, the beam
 * contact effect, the player trail's intensity and two state machine behaviours. Most tests load a
 * scene through GameKit, change some inputs after the load and run HostLoop for about a second.
 * The trail test uses RunScene's built run instead, and the animator test builds its controllers,
 * with their states, transitions and behaviours, in code.
 */
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class EffectsTests : GameTest
    {
        // G27: one script of each kind, as their scenes hold them, run for a second.
        [Fact]
        public void Rotate_scroll_fade_follow_sort_and_particle_scripts_do_their_work_over_a_second()
        {
            GameKit.Reset();
            CFX2_AutoRotate spinner = null;
            MeshRenderer water = null;
            jFadeMe glow = null;
            tempfollowplayer cloud = null;
            Transform player = null;
            JSortRocks rock = null;
            ParticleSystem sparks = null;
            GameKit.LoadScene(() =>
            {
                spinner = GameKit.Add<CFX2_AutoRotate>("Spinner");
                water = GameKit.Add<ScrollingUVs>("Water").gameObject.AddComponent<MeshRenderer>();
                water.material = new Material(Shader.Find("Sprites/Default"));
                glow = GameKit.Add<tk2dSprite>("Glow", new GameObject("Bob").transform).gameObject.AddComponent<jFadeMe>();
                player = new GameObject("Player").transform;
                cloud = GameKit.Add<tempfollowplayer>("Cloud");
                cloud.follow = player;
                cloud.transform.position = new Vector3(0f, 0f, 5f);
                Transform rocks = GameKit.Child("Rocks", new GameObject("Ground").transform).transform;
                rock = GameKit.Add<MeshRenderer>("Rock", rocks).gameObject.AddComponent<JSortRocks>();
                rock.transform.position = new Vector3(0f, 0f, 1f);
                sparks = GameKit.Add<CFX_AutoDestructShuriken>("Sparks").GetComponent<ParticleSystem>();
                ParticleSystem.MainModule main = sparks.main;
                main.loop = false;
                main.duration = 0.5f;
                // A half-second, non-looping system with 0.2-second particles finishes well inside
                // the one-second run, so its auto-destruct has time to fire.
                sparks.startLifetime = 0.2f;
            });
            // The start values are read after the load, so the checks measure only the change over
            // the second.
            float angle = spinner.transform.eulerAngles.y;
            Vector2 offset = water.material.mainTextureOffset;
            // A fade of half a second ends before the second is up.
            glow.FadeOut(0.5f);
            player.position = new Vector3(3f, 4f, 0f);

            HostLoop.RunSeconds(1f);

            // That is 40 degrees about y in one second, while the UV offset moves one unit in x.
            Assert.Equal(40f, spinner.transform.eulerAngles.y - angle, 2);
            Assert.Equal(1f, water.material.mainTextureOffset.x - offset.x, 2);
            Assert.False(glow.GetComponent<Renderer>().enabled);
            Assert.True(glow.GetComponent<tk2dSprite>().color.a <= 0f);
            // The cloud takes the player's x and y but keeps its own z of 5.
            Assert.Equal(new Vector3(3f, 4f, 5f), cloud.transform.position);
            // The rock at z 1 sorts into PlayfieldBG. Moved to z -1 below, it sorts into
            // Foreground after one frame.
            Assert.Equal("PlayfieldBG", rock.GetComponent<Renderer>().sortingLayerName);
            // Unity's equality treats a destroyed object as null, so this checks that the particle
            // object was destroyed.
            Assert.True(sparks == null);

            rock.transform.position = new Vector3(0f, 0f, -1f);
            HostLoop.Run(1);
            Assert.Equal("Foreground", rock.GetComponent<Renderer>().sortingLayerName);
        }

        // The shield's contact with Ben Johnson's beams: the first beam is out of reach, the second in it.
        [Fact]
        public void The_beam_contact_effect_plays_on_while_a_later_beam_is_in_reach()
        {
            GameKit.Reset();
            BeamContactPlayer contact = null;
            GameKit.LoadScene(() =>
            {
                foreach (float y in new[] { 50f, 0f })
                {
                    GameObject beam = GameKit.Child("Beam");
                    beam.tag = "BenBeam";
                    beam.transform.position = new Vector3(0f, y, 0f);
                }
                contact = GameKit.Add<BeamContactPlayer>("Shield");
                contact.shieldMaterial = new Material((Shader)null);
                contact.parentContactEffect = GameKit.Add<ParticleSystem>("Contact", contact.transform);
            });

            HostLoop.RunSeconds(0.5f);

            // An effect time past 0.4 after half a second shows the effect played through nearly
            // the whole time.
            Assert.True(contact.parentContactEffect.time > 0.4f);
        }

        [Fact]
        public void A_trail_set_back_from_off_gets_its_intensity_back()
        {
            RunScene.Build();
            PlayerTrailMatControl trail = RunScene.Player.TrailControl;
            Material material = trail.GetComponent<TrailRenderer>().material;
            // The scene's trail material's intensity, which Awake reads.
            GameKit.Set(trail, "m_defaultColorIntensity", 0.5f);
            trail.trailState = PlayerTrailMatControl.TrailStates.off;
            // 1.2 seconds lets the off state bring the intensity down to 0.
            HostLoop.RunSeconds(1.2f);
            Assert.Equal(0f, material.GetFloat("_Intensity"));

            trail.trailState = PlayerTrailMatControl.TrailStates.normal;

            // Setting the state back to normal restores 0.5 at once, with no frames run.
            Assert.Equal(0.5f, material.GetFloat("_Intensity"));
        }

        // The game's state machine behaviours, told by the Animator as its controller's states change.
        [Fact]
        public void A_shared_SMB_syncs_later_animators_to_the_first_and_HeartSMB_starts_the_egg_intro_when_its_state_ends()
        {
            GameKit.Reset();
            RuntimeAnimatorController scales = new RuntimeAnimatorController();
            scales.HostAddState("Ripple", 2f);
            // The null state name adds the behaviour without tying it to a named state, unlike
            // HeartSMB below, which is added to Beat.
            scales.HostAddBehaviour(null, ScriptableObject.CreateInstance<SMB>());
            Animator first = GameKit.Add<Animator>("Scales A");
            first.runtimeAnimatorController = scales;
            // The first animator runs for one second, half of the 2-second Ripple, before the
            // second animator is added.
            HostLoop.RunSeconds(1f);
            Animator second = GameKit.Add<Animator>("Scales B");
            second.runtimeAnimatorController = scales;
            HostLoop.Run(2);
            // Within one frame of the first one's time, not starting from 0.
            Assert.InRange(second.GetCurrentAnimatorStateInfo(0).normalizedTime - first.GetCurrentAnimatorStateInfo(0).normalizedTime, -0.011f, 0.011f);

            RuntimeAnimatorController heart = new RuntimeAnimatorController();
            heart.HostAddState("Beat", 0.5f);
            heart.HostAddState("Rest");
            // Beat, which lasts 0.5 seconds, is followed by Rest.
            heart.HostAddTransition("Beat", null, "Rest");
            HeartSMB heartSMB = ScriptableObject.CreateInstance<HeartSMB>();
            RuntimeAnimatorController eggIntro = new RuntimeAnimatorController();
            eggIntro.HostAddState("Hidden");
            eggIntro.HostAddState("Intro");
            // The egg moves from Hidden to Intro on the condition named Intro.
            eggIntro.HostAddTransition("Hidden", "Intro", "Intro");
            heartSMB.Egg1 = GameKit.Add<Animator>("Egg");
            heartSMB.Egg1.runtimeAnimatorController = eggIntro;
            heart.HostAddBehaviour("Beat", heartSMB);
            GameKit.Add<Animator>("Heart").runtimeAnimatorController = heart;
            HostLoop.Run(2);
            // Two frames in, Beat has not ended, so the egg is still Hidden.
            Assert.True(heartSMB.Egg1.GetCurrentAnimatorStateInfo(0).IsName("Hidden"));

            // 0.6 seconds takes Beat past its 0.5-second end, and HeartSMB then moves the egg on
            // to Intro.
            HostLoop.RunSeconds(0.6f);

            Assert.True(heartSMB.Egg1.GetCurrentAnimatorStateInfo(0).IsName("Intro"));
        }
    }
}
