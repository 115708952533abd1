using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class EffectsTests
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
                sparks.startLifetime = 0.2f;
            });
            float angle = spinner.transform.eulerAngles.y;
            Vector2 offset = water.material.mainTextureOffset;
            glow.FadeOut(0.5f);
            player.position = new Vector3(3f, 4f, 0f);

            HostLoop.RunSeconds(1f);

            Assert.Equal(40f, spinner.transform.eulerAngles.y - angle, 2);
            Assert.Equal(1f, water.material.mainTextureOffset.x - offset.x, 2);
            Assert.False(glow.GetComponent<Renderer>().enabled);
            Assert.True(glow.GetComponent<tk2dSprite>().color.a <= 0f);
            Assert.Equal(new Vector3(3f, 4f, 5f), cloud.transform.position);
            Assert.Equal("PlayfieldBG", rock.GetComponent<Renderer>().sortingLayerName);
            Assert.True(sparks == null);

            rock.transform.position = new Vector3(0f, 0f, -1f);
            HostLoop.Run(1);
            Assert.Equal("Foreground", rock.GetComponent<Renderer>().sortingLayerName);
        }
    }
}
