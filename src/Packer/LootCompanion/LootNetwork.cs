using H3MP;
using UnityEngine;

namespace Packer.LootCompanion
{
    public class LootNetwork
    {
        public static Transform GetClosestPlayer(Vector3 position)
        {
            Transform closest = null;
            float shortestDist = 99;

            foreach (var player in GameManager.players)
            {
                float dist = Vector3.Distance(position, player.Value.playerBody.transform.position);
                // Because of the null check the first player is always taken, whatever the 99
                // start value. Ties go to the later player.
                if (closest == null || dist <= shortestDist)
                {
                    closest = player.Value.playerBody.transform;
                    shortestDist = dist;
                }
            }
            return closest;
        }
    }
}
