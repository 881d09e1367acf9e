/*
 * Stores an inspector-assigned link to a BrownianMotion component and has no behavior of its own.
 */
using UnityEngine;

namespace Magic.Visual
{
    public class BrownianMotionReference : MonoBehaviour
    {
        public BrownianMotion brownianMotion;
    }
}
