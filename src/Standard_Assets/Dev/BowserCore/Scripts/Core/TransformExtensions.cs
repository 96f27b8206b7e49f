using UnityEngine;

namespace Bowser.Core
{
    public static class TransformExtensions
    {
        /// <summary>
        /// Only local values are reset, so the world pose still follows the parent.
        /// </summary>
        public static void ResetTransform(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Will recursively update the layer value of ALL child objects.
        /// Use sparingly, generally this should only be used as a convenience in editor workflows.
        /// </summary>
        public static void SetLayerIncludingChildren(this Transform transform, int layer)
        {
            transform.gameObject.layer = layer;
            // Iterating a Transform yields only its direct children; the recursion reaches deeper
            // levels, one call per level.
            foreach (Transform child in transform)
            {
                child.SetLayerIncludingChildren(layer);
            }
        }
    }
}
