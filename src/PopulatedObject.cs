/*
 * Carries per-object placement and randomization settings and reports changes to whatever is
 * subscribed to BroadcastChange. Apply sends Update and destruction sends Remove, each passing
 * this object. Settings get defaults from Unity's Reset, and in Awake when nothing was serialized.
 */
using System;
using Sirenix.Serialization;
using UnityEngine;

namespace Magic.Visual
{
    [Serializable]
    [ExecuteInEditMode]
    public class PopulatedObject : MonoBehaviour
    {
        /// <summary>
        /// Values are explicit; this class raises only Update and Remove.
        /// </summary>
        public enum Events
        {
            create = 0,
            copy = 1,
            Remove = 2,
            Update = 3
        }

        [Serializable]
        public class PopulateObjectProperties
        {
            public Vector3 localPos;

            public Vector3 localScale;

            public float localAngleZ;

            [Range(0, 1)] public float blendFriezeOrientation;

            public bool straight;

            [Range(0, 1)] public float probability;

            [Range(0, 180)] public float angleRandomizer;

            public float scaleRandomizer;

            public bool randomFlipX;

            public bool randomFlipY;
        }

        /// <summary>
        /// A plain delegate field, so any code can assign or invoke it; when nothing is subscribed
        /// the ?.Invoke calls do nothing.
        /// </summary>
        public Action<Events, PopulatedObject> BroadcastChange;

        [SerializeField] public PopulateObjectProperties populateObjectProperties;

        public void Reset()
        {
            ResetProperties();
        }

        private void ResetProperties()
        {
            // Defaults place the object every time (probability 1) with random X flips but no Y
            // flips; straight and blendFriezeOrientation keep false and 0.
            populateObjectProperties = new PopulateObjectProperties()
            {
                localPos = Vector3.zero,
                localScale = Vector3.one,
                localAngleZ = 0,
                probability = 1,
                angleRandomizer = 0,
                scaleRandomizer = 0,
                randomFlipX = true,
                randomFlipY = false
            };
        }

        public void Awake()
        {
            // Only an object without serialized properties gets the defaults.
            if (populateObjectProperties == null)
                ResetProperties();
        }

        public void Apply()
        {
            BroadcastChange?.Invoke(Events.Update, this);
        }

        public void OnDestroy()
        {
            BroadcastChange?.Invoke(Events.Remove, this);
        }
    }
}
