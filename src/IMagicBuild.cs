/*
 * Declares the contracts that visual components implement: exposing a sprite, texture or color,
 * building and rebuilding after prefab edits, editing and clearing polyline points, hiding
 * sub-components, cleaning up before a build, and modifying a mesh with a priority.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Visual
{
    public interface ISprite
    {
        Sprite Sprite { get; }
    }

    public interface ITexture
    {
        Texture Texture { get; }
    }


    public interface IMeshBuilderColor
    {
        Color MyColor { get; set; }
    }

    public interface IBuild
    {
        void Build(bool dirtyPrefab, bool forceBuild = false);
        void BuildAfterPrefabEdition(bool forced = false);
        GameObject MyGameGO { get; }
    }

    public interface IPointData
    {
        void ResetPoints();
    }

    public interface ISubComponentVisibility
    {
        void SubComponentsVisibility(bool isVisible);
    }


    public interface IPolyline2DPointData
    {
        PolyLine2D PolyLine2D { get; }
        void AddPoint();
        void InserPoint(int id);
        void RemovePointAt(int id);
        void RemovePoints(List<int> ids);
        void ClearPoints();
        List<Component> dependencies { get; set; }
    }

    public interface IMeshModifer
    {
        int Priority { get; }
        /// <summary>
        /// The mesh is passed by ref, so a modifier can replace the caller's CustomMesh outright.
        /// </summary>
        void ApplyModification(ref VisualBuilder.CustomMesh customMesh);
    }

    public interface IPreBuildCleanup
    {
        void PreBuildCleanup();
    }

    public interface IAautoOverridePrefab
    {
        bool autoOverridePrefab { get; }
    }
}
