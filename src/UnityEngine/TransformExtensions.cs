using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    public static class TransformExtensions
    {
        /// <summary>
        /// The direct children in sibling order.
        /// </summary>
        public static List<Transform> GetChildren(this Transform transform)
        {
            var children = new List<Transform>();
            for (int i = 0; i < transform.childCount; i++)
            {
                children.Add(transform.GetChild(i));
            }
            return children;
        }

        /// <summary>
        /// Turns the transform about its own z axis; positive degrees turn counter-clockwise.
        /// </summary>
        public static void RotateAroundZ(this Transform transform, float degrees)
        {
            // Euler applies z first, so adding to z is a turn about the local z axis.
            Vector3 euler = transform.rotation.eulerAngles;
            transform.rotation = Quaternion.Euler(euler.x, euler.y, euler.z + degrees);
        }
    }
}
