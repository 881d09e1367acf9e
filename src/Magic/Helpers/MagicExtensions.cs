using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Magic.Helpers
{
    public static class MagicExtensions
    {
        /// <summary>
        /// The GameObject's T, added first when it has none.
        /// </summary>
        public static T GetAddComponent<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            if (component == null)
                component = gameObject.AddComponent<T>();
            return component;
        }

        /// <summary>
        /// Sorts the list itself, highest key first; equal keys keep their order.
        /// </summary>
        public static void OrderByDescendingCustom<T, TKey>(this List<T> list, Func<T, TKey> key)
        {
            if (list == null || list.Count < 2) return;

            var sorted = list.OrderByDescending(key).ToList();
            list.Clear();
            list.AddRange(sorted);
        }

        /// <summary>
        /// Writes textureA + textureB into target.
        /// </summary>
        public static void AddTextures(this RenderTexture textureA, RenderTexture textureB, RenderTexture target)
        {
            TextureForge.AddTextures(textureA, textureB, target);
        }

        /// <summary>
        /// Writes source * multiply into target.
        /// </summary>
        public static void MultiplyTexture(this RenderTexture source, RenderTexture target, float multiply)
        {
            TextureForge.MultiplyTexture(source, target, multiply);
        }
    }
}
