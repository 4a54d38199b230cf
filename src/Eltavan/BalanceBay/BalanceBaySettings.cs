/*
 * Holds tuning values for a round and for deck response, and exposes clamped getters so
 * out-of-range values cannot reach gameplay code.
 */
namespace Eltavan.BalanceBay
{
    using UnityEngine;

    [CreateAssetMenu(menuName = "Eltavan/Balance Bay/Settings")]
    public sealed class BalanceBaySettings : ScriptableObject
    {
        [Header("Offline playtest, not an online capacity claim"), Range(1,20)] public int participants = 20;
        [Range(1,20)] public int qualifyingPlaces = 12; [Range(60,600)] public float timeLimit = 180;
        [Range(3,8)] public float botBaseSpeed = 5.4f;
        public int PlayerCount => Mathf.Clamp(participants, 1, 20);
        /// <summary>
        /// The quota can never exceed the number of players.
        /// </summary>
        public int Quota => Mathf.Clamp(qualifyingPlaces, 1, PlayerCount);
        public float TimeLimit => BalanceBayPlatform.Finite(timeLimit, 180, 60, 600);
        /// <summary>
        /// Bots cycle through four speed tiers. For example, index 5 gets the base speed plus
        /// 1*0.22.
        /// </summary>
        public float BotSpeed(int index) => BalanceBayPlatform.Finite(botBaseSpeed, 5.4f, 3, 8) + index % 4 * .22f;
        public bool preventBodyBlocking = true;
        [Header("Balance response"), Range(.1f,1.5f)] public float weightInfluence = .65f;
        [Range(4,36)] public float spring = 18; [Range(2,16)] public float damping = 8.5f; [Range(8,40)] public float maxAngularSpeed = 24; [Range(0,4)] public float edgeSlideSpeed = 1.6f;
    }
}
