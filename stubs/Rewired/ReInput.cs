// Stand-in for Rewired's ReInput: the players by id, each a device whose input the host sets.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        public static PlayerHelper players { get; } = new PlayerHelper();

        public sealed class PlayerHelper
        {
            readonly Dictionary<int, Player> byId = new Dictionary<int, Player>();

            public Player GetPlayer(int playerId)
            {
                if (!byId.TryGetValue(playerId, out Player p)) byId[playerId] = p = new Player();
                return p;
            }

            internal void EndFrame()
            {
                foreach (Player p in byId.Values) p.EndFrame();
            }

            internal void Clear()
            {
                foreach (Player p in byId.Values) p.Clear();
            }
        }

        /// <summary>
        /// Ends each player's frame at HostLoop.FrameEnded and clears their input on Resetting.
        /// Rewired has no such hooks.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            HostLoop.FrameEnded += players.EndFrame;
            HostLoop.Resetting += players.Clear;
        }
    }
}
