/*
 * A road between two nodes. Its visibility drives its opacity controller and, the first time it
 * becomes visible, lays dot objects along bakedPath. The dots are spaced by the scene's
 * roadDotSpacing, with roadDotPadding left clear at both ends, and are placed relative to the from
 * node.
 */
using UnityEngine;

namespace BravelandOnline
{
    public class Road : MonoBehaviour
    {
        public Node from;
        public Node to;
        public Vector2[] bakedPath;
        public PPOpacityController opacityController;

        private bool _isVisible;
        private bool _dotsMade;

        public WorldMap scene { get; set; }

        public bool isVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                if (value && !_dotsMade)
                    MakeDots();
                if (opacityController)
                    opacityController.opacity = value ? 1.0f : 0.0f;
            }
        }

        private void MakeDots()
        {
            // Set before the checks, so a road that cannot make dots never tries again.
            _dotsMade = true;
            if (!scene || !scene.roadDotPrototype || bakedPath == null || bakedPath.Length < 2 || scene.roadDotSpacing <= 0.0f)
                return;

            // Total polyline length: the sum of the distances between consecutive baked points.
            float length = 0.0f;
            for (int i = 1; i < bakedPath.Length; i++)
                length += (bakedPath[i] - bakedPath[i - 1]).magnitude;

            Vector3 origin = from.transform.position;
            float segmentStart = 0.0f;
            int segment = 1;
            // For example, length 10, padding 1 and spacing 3 give dots at 1, 4 and 7; 10 would
            // pass 10 − 1 = 9.
            for (float d = scene.roadDotPadding; d <= length - scene.roadDotPadding; d += scene.roadDotSpacing)
            {
                float segmentLength = (bakedPath[segment] - bakedPath[segment - 1]).magnitude;
                // Advances to the segment that contains distance d, but never past the last
                // segment.
                while (segment < bakedPath.Length - 1 && d > segmentStart + segmentLength)
                {
                    segmentStart += segmentLength;
                    segment++;
                    segmentLength = (bakedPath[segment] - bakedPath[segment - 1]).magnitude;
                }

                // A zero-length segment uses its start point instead of dividing by zero.
                Vector2 p = Vector2.Lerp(bakedPath[segment - 1], bakedPath[segment], segmentLength > 0.0f ? (d - segmentStart) / segmentLength : 0.0f);
                GameObject dot = Instantiate(scene.roadDotPrototype, transform);
                // Baked points are offsets from the from node; z comes from the road itself.
                dot.transform.position = new Vector3(origin.x + p.x, origin.y + p.y, transform.position.z);
                dot.SetActive(true);
                PPSprite sprite = dot.GetComponent<PPSprite>();
                // Links each dot to the road's opacity controller, the same one isVisible sets.
                if (sprite && opacityController)
                    sprite.opacityController = opacityController;
            }
        }
    }
}
