/*
 * Builds a new PPQuadMesh fitted to the given areas on each Acquire; Release disposes a mesh and
 * ignores null.
 */
using UnityEngine;

public static class PPQuadMeshFactory
{
    public static PPQuadMesh Acquire(Rect spriteArea, Vector2 scale, Vector2 shift, Rect uvArea, IPPTextureEventListener listener)
    {
        PPQuadMesh mesh = new PPQuadMesh();
        mesh.Adjust(spriteArea, scale, shift, uvArea);
        return mesh;
    }

    public static void Release(PPQuadMesh mesh)
    {
        if (mesh != null)
        {
            mesh.Dispose();
        }
    }
}
