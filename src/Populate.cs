/*
 * Scatters randomized copies of the PopulatedObject children of populateReference along the
 * segments of a PolyLine2D, as children of this object. The number of copies per segment follows
 * its length times a per-point density. Their size blends between per-point values at the
 * segment's ends. Both value lists are FloatPoints components added to the polyline on first use.
 * Copies are rebuilt when the polyline fires hugeChange, or when a reference object broadcasts
 * Update while this component is live and enabled. Odin serializes the component in binary format.
 */
using Magic.Helpers;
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
        /// Created on first read: adds a FloatPoints to the polyline's GameObject and registers
        /// this component as its owner. Each read while the field is null adds another component.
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

        /// <summary>
        /// Same lazy creation as PopulateSize, starting from the same default value as the size
        /// list.
        /// </summary>
        FloatPoints PopulateDensity
        {
            get
            {
                if (populateDensity == null)
                {
                    populateDensity = polyLine2D.gameObject.AddComponent<FloatPoints>();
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

        public void Reset()
        {
            name = "Populate";

            if (populateReference != null)
            {
                var objects = populateReference.GetComponentsInChildren<PopulatedObject>();
            }

            // Reruns the lookup so a freshly reset component finds its polyline.
            Awake();
        }

        //Setup every variables
        public void Awake()
        {
            if (polyLine2D == null)
            {
                polyLine2D = transform.GetComponent<PolyLine2D>();

                if (polyLine2D == null && transform.parent != null)
                {
                    // Without a PolyLine2D of its own, the parent's is used.
                    polyLine2D = transform.parent.GetComponent<PolyLine2D>();
                }
            }
        }

        public void OnEnable()
        {
            if (polyLine2D)
            {
                // Populating here rebuilds the copies each time the component is enabled, not only
                // on polyline changes.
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
        /// <summary>
        /// Old copies are destroyed from the last child down before anything else, so even with no
        /// reference the object ends up with no children.
        /// </summary>
        void PopulateObjects()
        {
            // The copies placed before are this object's children.
            for (var i = transform.childCount - 1; i >= 0; i--)
                MagicGameObject.Destroy(transform.GetChild(i).gameObject, false);

            if (populateReference == null)
                return;

            var objects = populateReference.GetComponentsInChildren<PopulatedObject>();
            foreach (var populatedObject in objects)
            {
                // Unhooking first keeps one subscription per reference object however often this
                // runs.
                populatedObject.BroadcastChange -= OnPopulatedObjectChange;
                populatedObject.BroadcastChange += OnPopulatedObjectChange;
            }

            if (objects.Length == 0)
                return;

            var points = polyLine2D.points;
            // A closed polyline also fills the segment from the last point back to the first; next
            // wraps there through the modulo.
            for (var i = 0; i < (polyLine2D.closed ? points.Count : points.Count - 1); i++)
            {
                var next = (i + 1) % points.Count;
                var segmentAngle = MagicGeometry.AngleFromVector2(points[next] - points[i], true);
                // Length times the density at the segment's start: a 4-unit segment with density
                // 2.5 gets 10 slots, and density 0 or below gives none.
                var count = Mathf.RoundToInt(Vector2.Distance(points[i], points[next]) * PopulateDensity.pointsData[i]);
                for (var j = 0; j < count; j++)
                {
                    // Random.Range with ints excludes the upper bound, so every index is valid.
                    var reference = objects[Random.Range(0, objects.Length)];
                    var properties = reference.populateObjectProperties;
                    // Each slot is kept with chance probability, so 0.3 keeps about 3 of 10; kept
                    // slots stay at their even spacing.
                    if (Random.value >= properties.probability)
                        continue;

                    // Slots sit at the centres of equal parts: count 4 gives t = 0.125, 0.375,
                    // 0.625 and 0.875.
                    var t = (j + 0.5f) / count;
                    // Straight copies ignore the segment direction; otherwise
                    // blendFriezeOrientation scales how much of the segment angle they take,
                    // before a random offset within ±angleRandomizer.
                    var rotation = Quaternion.Euler(0f, 0f, properties.localAngleZ + (properties.straight ? 0f : segmentAngle * properties.blendFriezeOrientation)
                                                            + Random.Range(-properties.angleRandomizer, properties.angleRandomizer));
                    // Size blends from the start point's value to the end point's along t, then
                    // varies by up to ±scaleRandomizer as a fraction.
                    var scale = properties.localScale * Mathf.Lerp(PopulateSize.pointsData[i], PopulateSize.pointsData[next], t)
                                * (1f + Random.Range(-properties.scaleRandomizer, properties.scaleRandomizer));
                    if (properties.randomFlipX && Random.value < 0.5f)
                        scale.x = -scale.x;
                    if (properties.randomFlipY && Random.value < 0.5f)
                        scale.y = -scale.y;

                    var copy = Instantiate(reference.gameObject, transform);
                    // Plain assignment replaces any handlers on the copy with this one only.
                    copy.GetComponent<PopulatedObject>().BroadcastChange = OnPopulatedObjectChange;
                    // localPos is turned by the copy's rotation and added in polyline space before
                    // the sum is moved to world space.
                    copy.transform.position = polyLine2D.transform.TransformPoint((Vector3)Vector2.Lerp(points[i], points[next], t) + rotation * properties.localPos);
                    copy.transform.rotation = polyLine2D.transform.rotation * rotation;
                    copy.transform.localScale = scale;
                }
            }
        }

        void OnPopulatedObjectChange(PopulatedObject.Events change, PopulatedObject populatedObject)
        {
            // Only a live, enabled Populate repopulates; a disabled or destroyed one stays hooked on the reference.
            if (change == PopulatedObject.Events.Update && this && isActiveAndEnabled)
                PopulateObjects();
        }

        #endregion
        #endregion

        #endregion

        #region Serialization
        public DataFormat GetFormatToSerializeAs(bool isPlayer)
        {
            // Binary is returned whether or not isPlayer is set.
            return DataFormat.Binary;
        }
        #endregion
    }
}
