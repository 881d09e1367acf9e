using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode]
    public class Populate : SerializedMonoBehaviour, IOverridesSerializationFormat
    {
        #region Public members
        public GameObject populateReference;
        #endregion

        #region Polyline settings
        [Header("Debug")]
        public PolyLine2D polyLine2D;

        /// <summary>
        /// Created and linked on first access. The labelled component is added to the polyline's
        /// GameObject.
        /// </summary>
        FloatPoints PopulateSize
        {
            get
            {
                if (populateSize == null)
                {
                    populateSize = polyLine2D.gameObject.AddComponent<FloatPoints>();
                    populateSize.Set(polyLine2D, FriezeSetting.Instance.defaultSizePoint, "Populate Size", this);
                }

                return populateSize;
            }
        }

        FloatPoints PopulateDensity
        {
            get
            {
                if (populateDensity == null)
                {
                    populateDensity = polyLine2D.gameObject.AddComponent<FloatPoints>();
                    // Uses the same default as size.
                    populateDensity.Set(polyLine2D, FriezeSetting.Instance.defaultSizePoint, "Populate Density", this);
                }

                return populateDensity;
            }
        }

        private FloatPoints populateSize;
        private FloatPoints populateDensity;
        #endregion

        #region Public functions

        #region Awake,enable,disable,update

        /// <summary>
        /// Reset is called by the editor; it renames the object and then runs Awake to find the
        /// polyline again.
        /// </summary>
        public void Reset()
        {
            name = "Populate";

            if (populateReference != null)
            {
                var objects = populateReference.GetComponentsInChildren<PopulatedObject>();
            }

            Awake();
        }

        //Setup every variables
        public void Awake()
        {
            if (polyLine2D == null)
            {
                polyLine2D = transform.GetComponent<PolyLine2D>();

                if (polyLine2D == null)
                {
                    // transform.parent must exist when this object has no PolyLine2D of its own.
                    polyLine2D = transform.parent.GetComponent<PolyLine2D>();
                }
            }
        }

        public void OnEnable()
        {
            if (polyLine2D)
            {
                // Subscribes to hugeChange only, so minorChange edits do not repopulate.
                polyLine2D.hugeChange += PopulateObjects;
                PopulateObjects();
            }
        }

        public void OnDisable()
        {
            if (polyLine2D)
            {
                polyLine2D.hugeChange -= PopulateObjects;
            }
        }

        #region populate
        void PopulateObjects()
        {
        }

        #endregion
        #endregion

        #endregion

        #region Serialization
        /// <summary>
        /// Odin stores this component in binary format in both editor and player.
        /// </summary>
        public DataFormat GetFormatToSerializeAs(bool isPlayer)
        {
            return DataFormat.Binary;
        }
        #endregion
    }
}
