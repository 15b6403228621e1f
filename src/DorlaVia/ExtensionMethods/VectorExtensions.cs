/*
 * Returns a copy of a 2D vector with its y component replaced.
 */
using UnityEngine;

namespace DorlaVia.ExtensionMethods
{
    public static class VectorExtensions
    {
        public static Vector2 WithY(this Vector2 vector, float y)
        {
            return new Vector2(vector.x, y);
        }
    }
}
