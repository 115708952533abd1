// Stand-in for Advanced FPS Counter's AFPSCounter component: the live one is Instance; it keeps its mode, measures
// nothing and draws no overlay.
using UnityEngine;

namespace CodeStage.AdvancedFPSCounter
{
    public class AFPSCounter : MonoBehaviour
    {
        public static AFPSCounter Instance { get; private set; }

        public OperationMode OperationMode = OperationMode.Normal;
        public FPSCounterData fpsCounter = new FPSCounterData();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HookReset()
        {
            HostLoop.Resetting += () => Instance = null;
        }

        void Awake()
        {
            if (Instance == null) Instance = this;
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }
    }
}
