/*
 * Draws editor-only debug shapes out of Unity Debug.DrawLine segments. The shapes are a square
 * wire grid placed by a center and a rotation, an arrow with a four-sided head, and a plain line.
 * Every method carries Conditional("UNITY_EDITOR"), so calls to it are dropped from builds where
 * that symbol is not defined. Shapes are built in a local frame, then rotated and offset into
 * world space. Color, duration and depthTest are passed unchanged to every segment.
 */
using UnityEngine;
using Conditional = System.Diagnostics.ConditionalAttribute;

namespace Bowser
{
    public static class DebugDraw
    {
        [Conditional("UNITY_EDITOR")]
        public static void WirePlane(Vector3 center, Vector3 normal, float size, int subdivisions, Color color, float duration = 0, bool depthTest = true)
        {
        }

        /// <summary>
        /// Draws a plane out of debug lines.
        ///
        /// The number of subdivisions is a quality measure.
        /// </summary>

        [Conditional("UNITY_EDITOR")]
        public static void DrawWirePlane(Vector3 center, Quaternion rotation, float size, int subdivisions, Color color, float duration = 0, bool depthTest = true)
        {
            
            // Negative counts are rejected. Zero is allowed and leaves only the outline: both grid
            // loops then run no passes, so the divisions by subdivisions never execute.
            if (subdivisions < 0)
            {
                throw new System.NotSupportedException();
            }
            
            // Corners sit in the local XY plane at z = 0, so the unrotated plane faces local Z and
            // the rotation alone sets its orientation. The size is the full edge length: size 2
            // gives corners at plus and minus 1.
            float halfSize = size / 2.0f;
            //Define the planes corners.
            Vector3 bottomRight = new Vector3(halfSize, -halfSize, 0);
            Vector3 topRight = new Vector3(halfSize, halfSize, 0);
            Vector3 bottomLeft = new Vector3(-halfSize, -halfSize, 0);
            Vector3 topLeft = new Vector3(-halfSize, halfSize, 0);
            
            //Outlines.
            Debug.DrawLine(center + rotation * bottomRight, center + rotation * topRight, color, duration, depthTest);
            Debug.DrawLine(center + rotation * topRight, center + rotation * topLeft, color, duration, depthTest);
            Debug.DrawLine(center + rotation * topLeft, center + rotation * bottomLeft, color, duration, depthTest);
            Debug.DrawLine(center + rotation * bottomLeft, center + rotation * bottomRight, color, duration, depthTest);
            
            //Vertical lines.
            for (var i = 0; i < subdivisions; i++)
            {
                // t runs 0, 1/n, up to (n-1)/n and never reaches 1. With size 2 and subdivisions
                // 4, t is 0, 0.25, 0.5 and 0.75, which gives lines at local y -1, -0.5, 0 and 0.5.
                // The first overlaps the bottom outline, and the top edge comes only from the
                // outline.
                float t = (float)i / subdivisions;
                // These are matching points on the right and left edges, so each segment runs
                // along local X at height t.
                Vector3 bottom = Vector3.Lerp(bottomRight, topRight, t);
                Vector3 top = Vector3.Lerp(bottomLeft, topLeft, t);
                
                Debug.DrawLine(center + rotation * bottom, center + rotation * top, color, duration, depthTest);
            }
            
            //Horizontal lines.
            for (var i = 0; i < subdivisions; i++)
            {
                // The spacing matches the first loop, but the points walk the bottom and top edges
                // from right to left, so each segment runs along local Y. At t = 0 it overlaps the
                // right outline.
                float t = (float)i / subdivisions;
                Vector3 right = Vector3.Lerp(bottomRight, bottomLeft, t);
                Vector3 left = Vector3.Lerp(topRight, topLeft, t);

                Debug.DrawLine(center + rotation * right, center + rotation * left, color, duration, depthTest);
            }
        }

        [Conditional("UNITY_EDITOR")]
        public static void Arrow(Vector3 position, Vector3 normal, float length, Color color, float duration = 0, bool depthTest = true)
        {
        }

        [Conditional("UNITY_EDITOR")]
        public static void DrawArrow(Vector3 start, Vector3 end, Color color, float duration = 0, bool depthTest = true)
        {
            Vector3 direction = (end - start);
        }

        /// <summary>
        /// The head size comes from the length argument, not from the start-to-end distance. Length
        /// 4 gives a head reaching 0.5 off the axis and set back 1 from the tip. The head is
        /// oriented with Quaternion.LookRotation(direction), so direction decides which way the
        /// head opens.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        private static void DrawArrow(Vector3 start, Vector3 end, Vector3 direction, float length, Color color, float duration = 0, bool depthTest = true)
        {
            //Size of the arrow head.
            float headSize = length * .125f;
            //Distance from arrow tip to arrow base.
            float headDistance = length * .25f;

            //Points on our arrow head in local space.
            Quaternion directionRotation = Quaternion.LookRotation(direction);
            // These are four points at right, up, left and down around the local Z axis, each
            // headDistance behind end. Once rotated into direction, they form a square, and each
            // corner gets a spoke to the tip.
            Vector3 head1 = end + directionRotation * new Vector3(headSize, 0, -headDistance);
            Vector3 head2 = end + directionRotation * new Vector3(0, headSize, -headDistance);
            Vector3 head3 = end + directionRotation * new Vector3(-headSize, 0, -headDistance);
            Vector3 head4 = end + directionRotation * new Vector3(0, -headSize, -headDistance);

            //Draw the main line.
            Debug.DrawLine(start, end, color, duration, depthTest);

            //Draw the arrow head.
            Debug.DrawLine(head1, end, color, duration, depthTest);
            Debug.DrawLine(head2, end, color, duration, depthTest);
            Debug.DrawLine(head3, end, color, duration, depthTest);
            Debug.DrawLine(head4, end, color, duration, depthTest);

            //Connect the arrow head.
            Debug.DrawLine(head1, head2, color, duration, depthTest);
            // Joining head1 through head4 in order closes that square around the shaft.
            Debug.DrawLine(head2, head3, color, duration, depthTest);
            Debug.DrawLine(head3, head4, color, duration, depthTest);
            Debug.DrawLine(head4, head1, color, duration, depthTest);
        }

        /// <summary>
        /// Thin editor-only wrapper over Debug.DrawLine, with the same defaults as the other
        /// helpers here.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public static void Line(Vector3 start, Vector3 end, Color color, float duration = 0, bool depthTest = true)
        {
            Debug.DrawLine(start, end, color, duration, depthTest);
        }
    }
}
