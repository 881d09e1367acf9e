using System.Collections.Generic;
using UnityEngine;

namespace Magic.Visual
{
    /// <summary>
    /// Do not directly use this class
    /// Use one of its implementation
    /// </summary>
    /// <typeparam name="I">Things to store</typeparam>
    public class DataPoints<I> : MonoBehaviour, IPolyline2DPointData
    {
        public string label;

        /// <summary>
        /// Owners registered by Set; a component that calls Set twice appears twice, and Unset
        /// removes one entry per call.
        /// </summary>
        public List<Component> dependencies { get; set; }
        
        [SerializeField]
        private PolyLine2D polyLine2D;
        public PolyLine2D PolyLine2D
        {
            get => polyLine2D;
            set => polyLine2D = value;
        }

        public I defaultValue;

        public List<I> pointsData;

        public void Set(Setting setting, Component owner)
        {
            Set(setting.polyLine2DRef, setting.defaultValue, setting.textLabel, owner);
        }

        public void Set(PolyLine2D polyLine2DRef, I defaultValue, string textLabel, Component owner)
        {
            this.polyLine2D = polyLine2DRef;
            this.defaultValue = defaultValue;

            dependencies ??= new List<Component>();
            dependencies.Add(owner);

            // An existing label is kept, so a second Set with another text leaves the first label
            // in place.
            if (string.IsNullOrEmpty(label))
                label = textLabel;

            LinkPolyline2D();
        }

        public Setting Get()
        {
            var setting = new Setting()
            {
                polyLine2DRef = polyLine2D,
                defaultValue = defaultValue,
                textLabel = label
            };
            return setting;
        }

        public void Unset(Component owner)
        {
            if (owner == null)
                return;
            
            if (dependencies == null)
                return;

            dependencies.Remove(owner);
        }

        public struct Setting
        {
            public PolyLine2D polyLine2DRef;
            public I defaultValue;
            public string textLabel;
        }

        public void OnValidate()
        {
            if (polyLine2D == null)
            {
                return;
            }

            LinkPolyline2D();
        }

        public virtual void AddPoint()
        {
            pointsData.Add(defaultValue);
        }

        public void ClearPoints()
        {
            pointsData.Clear();
        }

        public void InserPoint(int id)
        {
            pointsData.Insert(id, defaultValue);
        }

        public void RemovePointAt(int id)
        {
            pointsData.RemoveAt(id);
        }

        /// <summary>
        /// Every index in ids is matched against the old positions, so removals do not shift each
        /// other, and ids beyond the list are ignored. For 5 entries and ids {1, 3}, entries 0, 2
        /// and 4 remain.
        /// </summary>
        public void RemovePoints(List<int> ids)
        {
            var newList = new List<I>();
            for (var i = 0; i < pointsData.Count; i++)
            {
                if(!ids.Contains(i))
                    newList.Add(pointsData[i]);
            }

            pointsData = newList;
        }

        private void LinkPolyline2D()
        {
            if (pointsData == null)
                pointsData = new List<I>();
            
            // A count mismatch discards every stored value. For a polyline of 4 points and a list
            // of 3, the list becomes 4 copies of defaultValue, not the 3 old values plus one.
            if (pointsData.Count != polyLine2D.points.Count)
            {
                pointsData.Clear();
                for (var i = 0; i < polyLine2D.points.Count; i++)
                {
                    pointsData.Add(defaultValue);
                }
            }
        }
        
        public void ResetAllValueToDefault()
        {
            for (var i = 0; i < pointsData.Count; i++)
            {
                pointsData[i] = defaultValue;
            }
        }

        public static void CleanupPoints(MeshBuilder meshBuilder)
        {
            var components = meshBuilder.GetComponents<DataPoints<I>>();
            foreach (var points in components)
            {
                if(points)
                    Destroy(points);
            }
        }
    }
}
