/*
 * Settings shared by pointers and highlights (follow mode and opacity from 0 to 1), plus the
 * pointer prefab type.
 */
using System;
using UnityEngine;

namespace Tutorial
{
    public abstract class AbstractTutorialPointerSettings
    {
        public bool FollowTarget;
        [Range(0, 1)]
        public float Alpha = 1;
    }

    [Serializable]
    public class TutorialPointerSettings : AbstractTutorialPointerSettings
    {
        public TutorialPointerType Type;
    }
}
