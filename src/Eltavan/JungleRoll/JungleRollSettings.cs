/*
 * Holds tunable race settings and exposes them through sanitised accessors. These clamp counts to
 * valid ranges and replace NaN or infinite values with fallbacks, so raw fields are never read
 * directly. JungleRollText returns the hint string in the active language and passes every other
 * key to another text table.
 */
using UnityEngine;

namespace Eltavan.JungleRoll
{
    [CreateAssetMenu(menuName="Eltavan/Jungle Roll/Settings")]
    public sealed class JungleRollSettings:ScriptableObject
    {
        [Header("Local playtest — no online/server claim")]
        [Range(1,20)] public int participants=20;
        [Range(1,20)] public int qualifyingPlaces=12;
        [Range(60,600)] public float timeLimit=240f;
        [Tooltip("Optional ghost-racer mode. Disabled by default: racers collide and can jostle each other.")]
        public bool preventBodyBlocking=false;
        [Range(3,8)] public float botBaseSpeed=5.5f;
        [Header("Readable difficulty")]
        [Range(6,60)] public float slowRoll=24, mediumRoll=32, fastRoll=40;
        [Header("Sticky mud — dry stones immediately restore normal movement")]
        [Range(.12f,1)] public float mudSpeedMultiplier=.23f;
        [Range(.45f,1)] public float mudJumpMultiplier=.78f;
        [Range(.15f,1)] public float mudAirSpeedMultiplier=.42f;
        [Range(0,4)] public float edgeSlide=1.6f;
        [Tooltip("-1 chooses a different pattern each round. 0–2 locks a reproducible pattern.")][Range(-1,2)] public int pattern=-1;
        public int PlayerCount=>Mathf.Clamp(participants,1,20);
        /// <summary>
        /// The quota can never exceed the clamped player count.
        /// </summary>
        public int Quota=>Mathf.Clamp(qualifyingPlaces,1,PlayerCount);
        public float TimeLimit=>Finite(timeLimit,240,60,600);
        /// <summary>
        /// slot % 4 adds 0 to 0.57. Slot 6 gives 5.5 + 2 × 0.19 = 5.88.
        /// </summary>
        public float BotSpeed(int slot)=>Finite(botBaseSpeed,5.5f,3,8)+(slot%4)*.19f;
        /// <summary>
        /// Tier 0 is slow, tier 1 medium, and any other tier fast. The fallback is 32.
        /// </summary>
        public float RollSpeed(int tier)=>Finite(tier==0?slowRoll:tier==1?mediumRoll:fastRoll,32,6,60);
        /// <summary>
        /// A non-finite value returns the fallback unclamped; a finite value is clamped to the
        /// range.
        /// </summary>
        public static float Finite(float x,float fallback,float min,float max)=>float.IsNaN(x)||float.IsInfinity(x)?fallback:Mathf.Clamp(x,min,max);
    }

    public static class JungleRollText
    {
        /// <summary>
        /// Six hint strings, indexed by the active language.
        /// </summary>
        static readonly string[] Hints={"COMPENSE O GIRO • A lama reduz sua velocidade. Salte os obstáculos!","COUNTER THE ROLL • Mud slows you down. Jump over the obstacles!","COMPENSA EL GIRO • El barro te frena. ¡Salta los obstáculos!","COMPENSEZ LA ROTATION • La boue ralentit. Sautez les obstacles !","GLEICHE DIE DREHUNG AUS • Schlamm bremst. Spring über Hindernisse!","COMPENSA LA ROTAZIONE • Il fango rallenta. Salta gli ostacoli!"};
        /// <summary>
        /// The language index is clamped to 0–5 to stay within Hints.
        /// </summary>
        public static string T(string key){if(key=="hint")return Hints[Mathf.Clamp((int)L10n.Active,0,5)];return Eltavan.BalanceBay.BalanceBayText.T(key);}
    }
}
