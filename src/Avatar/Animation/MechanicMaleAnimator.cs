/*
 * Mechanic animator that binds the male mechanic controller on Awake.
 */
using UnityEngine;

namespace JALVIVIK.Avatar.Animation
{
	public class MechanicMaleAnimator : MechanicAnimator
    {
        private void Awake()
        {
            SetController("Avatar/Mechanic/MechanicMale");
        }

    }
}
