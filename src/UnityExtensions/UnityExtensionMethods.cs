using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityExtensions
{
    /// <summary>
    /// Small helpers on engine and system types: layers and layer masks, headings, dates, and a
    /// test against a type's default value.
    /// </summary>
    public static class UnityExtensionMethods
    {
        /// <summary>
        /// The object and everything below it go to the layer.
        /// </summary>
        public static void SetLayerRecursively(this GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            foreach (Transform child in gameObject.transform)
                child.gameObject.SetLayerRecursively(layer);
        }

        public static bool IsInLayerMask(this GameObject gameObject, LayerMask mask)
        {
            return (mask.value & (1 << gameObject.layer)) != 0;
        }

        public static LayerMask AddToMask(this LayerMask mask, int layer)
        {
            return mask.value | (1 << layer);
        }

        public static LayerMask RemoveFromMask(this LayerMask mask, int layer)
        {
            return mask.value & ~(1 << layer);
        }

        public static LayerMask AddToMask(this LayerMask mask, string layerName)
        {
            return mask.AddToMask(LayerMask.NameToLayer(layerName));
        }

        public static LayerMask RemoveFromMask(this LayerMask mask, string layerName)
        {
            return mask.RemoveFromMask(LayerMask.NameToLayer(layerName));
        }

        /// <summary>
        /// Degrees (-180..180) that turn the other direction into this one about the up axis, e.g.
        /// a heading turned a quarter to the right against forward gives 90.
        /// </summary>
        public static float AngleWith(this Vector3 direction, Vector3 other)
        {
            var cross = Vector3.Cross(other, direction);
            return Mathf.Atan2(cross.y, Vector3.Dot(other, direction)) * Mathf.Rad2Deg;
        }

        public static DateTime AddADay(this DateTime date)
        {
            return date.AddDays(1);
        }

        /// <summary>
        /// True for the type's default value (null for a reference, the zero value otherwise).
        /// </summary>
        /// <summary>
        /// Runs the action on each element and gives the elements back, in order.
        /// </summary>
        public static List<T> Do<T>(this IEnumerable<T> source, Action<T> action)
        {
            var list = new List<T>();
            foreach (T item in source)
            {
                action(item);
                list.Add(item);
            }
            return list;
        }

        public static bool IsTNull<T>(this T value)
        {
            return EqualityComparer<T>.Default.Equals(value, default(T));
        }
    }
}
