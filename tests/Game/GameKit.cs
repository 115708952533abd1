using System;
using System.IO;
using System.Reflection;
using Rewired;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// What the game's tests share: a fresh world in its own working folder, scenes built as Unity
    /// loads them (serialized fields set before Awake), and Rewired presses for player 0.
    /// </summary>
    public static class GameKit
    {
        const int TEST_SCENE = 90;
        static readonly string Root = Path.Combine(Path.GetTempPath(), "lanteria-tests-" + Environment.ProcessId);

        /// <summary>
        /// Resets the world and the game's statics as a fresh start holds them, and starts from an
        /// empty working folder (saves are written under it).
        /// </summary>
        public static void Reset()
        {
            HostLoop.Reset();
            AppraiserRoom.inAppraiserRoom = false;
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
            Directory.CreateDirectory(Root);
            Directory.SetCurrentDirectory(Root);
            HostLoop.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
        }

        /// <summary>
        /// Loads a scene whose objects the builder makes; their Awake and OnEnable run after the
        /// builder, as they do after Unity deserializes a scene.
        /// </summary>
        public static void LoadScene(Action builder, int frames = 1)
        {
            HostLoop.RegisterScene(TEST_SCENE, "Test", builder);
            SceneManager.LoadScene(TEST_SCENE);
            HostLoop.Run(frames);
        }

        public static void Set(object target, string field, object value)
        {
            Program.SetField(target, field, value);
        }

        public static T Add<T>(string name, Transform parent = null) where T : Component
        {
            return Child(name, parent).AddComponent<T>();
        }

        /// <summary>
        /// A new object under parent (at the scene's root without one).
        /// </summary>
        public static GameObject Child(string name, Transform parent = null)
        {
            GameObject go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            return go;
        }

        /// <summary>
        /// The save file SavedGameManager writes without Steam, as its own constants name it.
        /// </summary>
        public static string SaveFile
        {
            get { return SaveConst("DIR") + SaveConst("NON_STEAM_DIR") + SaveConst("FILE_NAME"); }
        }

        static string SaveConst(string name)
        {
            return (string)typeof(SavedGameManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
        }

        public static Player Player
        {
            get { return ReInput.players.GetPlayer(0); }
        }

        /// <summary>
        /// Presses a Rewired action of player 0 for one frame, then runs the frames given.
        /// </summary>
        public static void Press(string action, int frames = 1)
        {
            Player.HostPress(action);
            HostLoop.Run(frames);
        }

        /// <summary>
        /// Pushes a Rewired axis of player 0 for one frame and lets it go for one.
        /// </summary>
        public static void Push(string axis, float value)
        {
            Player.HostSetAxis(axis, value);
            HostLoop.Run(1);
            Player.HostSetAxis(axis, 0f);
            HostLoop.Run(1);
        }

        /// <summary>
        /// A mixer fader's value, which must be set.
        /// </summary>
        public static float Fader(AudioMixer mixer, string name)
        {
            Assert.True(mixer.GetFloat(name, out float value), name);
            return value;
        }
    }

    /// <summary>
    /// A game test fails when a script threw while it ran: the host loop logs it and goes on, as Unity does.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        public void Dispose()
        {
            Exception e = HostLoop.LastException;
            Assert.True(e == null, "The game threw: " + e);
        }
    }
}
