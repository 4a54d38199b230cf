/*
 * Marks a ground surface with a mud flag, which defaults to true.
 */
using UnityEngine;

namespace Eltavan.JungleRoll
{
    public sealed class JungleRollGround:MonoBehaviour{public bool mud=true;}
}
