// Stand-in for the H3MP multiplayer plugin, which no registry serves: only the members that the plugin
// calls. The host fills GameManager.players with the other players.
using System.Collections.Generic;
using H3MP.Networking;
using UnityEngine;

namespace H3MP
{
    public static class GameManager
    {
        /// <summary>The other players, by player id.</summary>
        public static readonly Dictionary<int, PlayerManager> players = new();
    }
}

namespace H3MP.Networking
{
    public class PlayerManager
    {
        public Scripts.PlayerBody playerBody;
    }
}

namespace H3MP.Scripts
{
    public class PlayerBody : MonoBehaviour { }
}
