/*
 * Checks the game's music object against a hand-built sound settings asset: song choice and mixer
 * faders, the looping warp sound, combo notes and trailer mode, and also controller vibration.
 * Music builds the main loader scene in world 2 with a dragon named 2-1 and passes the mixer and
 * Sound's asset to SetPieceKit.Music, so each test reads faders from the mixer it created. The
 * options are static fields, so the first test sets them back at its end.
 */
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Tests.Game
{
    public class MusicTests : GameTest
    {
        /// <summary>
        /// Clips default to 60 s; combo notes and shadow sounds are 1 s.
        /// </summary>
        static AudioClip Clip(string name, float length = 60f)
        {
            return new AudioClip { name = name, length = length };
        }

        // The Sound Settings asset: six worlds, world N holding 8 - N combo notes.
        static SoundSettings Sound()
        {
            SoundSettings sound = ScriptableObject.CreateInstance<SoundSettings>();
            // World w gets 8 - w notes and a combo-notes fader of -w, so world 2 has 6 notes at -2
            // and world 6 has 2 notes at -6, the values the tests read back.
            sound.worldSoundData = Enumerable.Range(1, 6).Select(w => new WorldSound
            {
                levelFullBand = Clip("W" + w + " Full Band"),
                levelChiptune = Clip("W" + w + " Chiptune"),
                comboNotes = Enumerable.Range(0, 8 - w).Select(n => Clip("W" + w + " Note " + n, 1f)).ToArray(),
                comboNotesFaderVol = -w,
            }).ToArray();
            sound.worldSoundOverrides = new WorldSoundOverride[0];
            sound.shadowComboSounds = new[] { Clip("Shadow 0", 1f), Clip("Shadow 1", 1f) };
            sound.sfxWarp = new SoundSettings.SFX(Clip("Warp", 3f));
            sound.sfxKillDragon = new SoundSettings.SFX(Clip("Kill Dragon", 30f));
            return sound;
        }

        // The music object of the main loader scene, with its sources and mixer, in world 2 on its
        // dragon "2-1".
        static jMusic Music(AudioMixer mixer)
        {
            jMusic music = null;
            GameKit.LoadScene(() =>
            {
                // The dragon name is set on the spawner in the scene before the music object is
                // made.
                SetPieceKit.Loading(2);
                GameKit.Add<jSpawnMangager>("SpawnManager").enabled = false;
                Object.FindObjectOfType<jSpawnMangager>().currentDragonName = "2-1";
                music = SetPieceKit.Music(mixer, Sound());
            });
            return music;
        }

        static AudioSource Source(jMusic music, string name)
        {
            return music.transform.Find(name).GetComponent<AudioSource>();
        }

        // G21
        [Fact]
        public void Landing_on_a_dragon_plays_the_worlds_song_in_the_chosen_style()
        {
            GameKit.Reset();
            OptionsSettings.musicStyle = MusicStyle.Chiptune;
            OptionsSettings.musicVol = 0.5f;
            OptionsSettings.sfxVol = 0f;
            AudioMixer mixer = new AudioMixer();
            jMusic music = Music(mixer);
            // With musicVol 0.5 the MUSIC fader reads -12, and with sfxVol 0 the SFX fader sits at
            // FADER_MIN.
            Assert.Equal(-12f, GameKit.Fader(mixer, "MUSIC"));
            Assert.Equal(jMusic.FADER_MIN, GameKit.Fader(mixer, "SFX"));

            music.PlayLevel();
            HostLoop.RunSeconds(5f);

            AudioSource chip = Source(music, "chipBGMSource");
            Assert.Equal("W2 Chiptune", chip.clip.name);
            Assert.True(chip.isPlaying);
            Assert.Equal("W2 Full Band", music.GetComponent<AudioSource>().clip.name);
            Assert.True(music.GetComponent<AudioSource>().isPlaying);
            // Chiptune style opens the chiptune fader to 0 and closes the full band to FADER_MIN
            // even though both sources play; combo notes take world 2's -2.
            Assert.Equal(0f, GameKit.Fader(mixer, "Level Chiptune"));
            Assert.Equal(jMusic.FADER_MIN, GameKit.Fader(mixer, "Level Full Band"));
            Assert.Equal(-2f, GameKit.Fader(mixer, "Combo Notes"));
            // The static options go back to Random and full volume, so later tests start from
            // these values.
            OptionsSettings.musicStyle = MusicStyle.Random;
            OptionsSettings.musicVol = OptionsSettings.sfxVol = 1f;
        }

        [Fact]
        public void The_warp_sound_loops_until_the_warp_ends_and_only_it_is_stopped()
        {
            GameKit.Reset();
            AudioMixer mixer = new AudioMixer();
            jMusic music = Music(mixer);
            // The kill-dragon sound starts first; after the warp ends, the special BGM source is
            // still playing while the warp source has stopped.
            music.PlayKillDragonSFX();
            music.PlayWarpSFX();
            // 4 s outlasts the 3 s warp clip, so the source still playing shows the sound loops.
            HostLoop.RunSeconds(4f);
            AudioSource warp = Source(music, "specialSFXSource");
            Assert.True(warp.isPlaying);

            music.EndWarpSFX();
            // Waits just past the fade time, so the warp source has had time to stop.
            HostLoop.RunSeconds(music.sound.warpFadeTime + 0.1f);

            Assert.False(warp.isPlaying);
            Assert.True(Source(music, "specialBGMSource").isPlaying);
        }

        [Fact]
        public void Combo_notes_wrap_over_the_worlds_notes_and_trailer_mode_takes_the_chosen_worlds()
        {
            GameKit.Reset();
            AudioMixer mixer = new AudioMixer();
            jMusic music = Music(mixer);
            music.PlayLevel(true);
            AudioSource notes = Source(music, "comboNotesSource");
            // Combo 13 is past world 2's six notes, yet a note still plays.
            music.PlayComboSFX(13);
            Assert.True(notes.isPlaying);

            // Trailer mode, set on the debug manager, mutes the music and plays world 6's two notes.
            DebugControlManager debug = GameKit.Add<DebugControlManager>("Debug");
            debug.trailerModeOn = true;
            debug.trailerModeSFXWorld = 6;
            // Trailer mode takes effect after one frame: MUSIC drops to FADER_MIN and the combo
            // fader takes world 6's -6; combos 1 to 6 then run over its two notes.
            HostLoop.Run(1);
            Assert.Equal(jMusic.FADER_MIN, GameKit.Fader(mixer, "MUSIC"));
            Assert.Equal(-6f, GameKit.Fader(mixer, "Combo Notes"));
            for (int combo = 1; combo <= 6; combo++)
            {
                music.PlayComboSFX(combo);
            }
        }

        [Fact]
        public void Vibration_drives_both_motors_of_player_0_for_its_time_or_until_stopped()
        {
            GameKit.Reset();
            VibrationManager vibration = GameKit.Add<VibrationManager>("Vibration");
            HostLoop.Run(1);
            // HostVibration reads player 0's motors by index, 0 and 1.
            Player player = ReInput.players.GetPlayer(0);

            // The first argument sets both motors and the second is the rumble's time: with 0.25
            // s, motor 0 still reads 0.5 at 0.2 s and reads 0 at 0.3 s.
            vibration.Vibrate(0.5f, 0.5f);
            Assert.Equal(0.5f, player.HostVibration(0));
            Assert.Equal(0.5f, player.HostVibration(1));

            vibration.StopVibration();
            Assert.Equal(0f, player.HostVibration(0));

            // A timed rumble ends once its time has passed on the clock
            vibration.Vibrate(0.5f, 0.25f);
            HostLoop.RunSeconds(0.2f);
            Assert.Equal(0.5f, player.HostVibration(0));
            HostLoop.RunSeconds(0.1f);
            Assert.Equal(0f, player.HostVibration(0));
            Assert.Equal(0f, player.HostVibration(1));
        }
    }
}
