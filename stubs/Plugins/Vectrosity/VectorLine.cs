// Stand-in for Vectrosity's VectorLine: SetLine3D makes the line's object, named
// "Vector SetLine3D" as the game expects; nothing is drawn.
using UnityEngine;

namespace Vectrosity
{
    public class VectorLine
    {
        public Material material;
        public float lineWidth;
        GameObject vectorObject;

        public static VectorLine SetLine3D(Color color, params Vector3[] points)
        {
            var line = new VectorLine { vectorObject = new GameObject("Vector SetLine3D") };
            line.vectorObject.transform.position = points[0];
            return line;
        }

        public static void Destroy(ref VectorLine line)
        {
            if (line == null) return;
            Object.Destroy(line.vectorObject);
            line = null;
        }
    }
}
