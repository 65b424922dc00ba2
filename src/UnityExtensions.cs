using UnityEngine;

public static class UnityExtensions
{
    public static float GetPathLength(this NavMeshPath path)
    {
        float length = 0f;
        for (int i = 1; i < path.corners.Length; i++)
        {
            length += Vector3.Distance(path.corners[i - 1], path.corners[i]);
        }
        return length;
    }

    public static float GetScreenWidth(this Camera camera)
    {
        return camera.pixelWidth;
    }

    public static Vector3 To3D(this Vector2 v, float z)
    {
        return new Vector3(v.x, v.y, z);
    }

    public static void DoClear(this Camera camera)
    {
        GL.Clear(true, true, camera.backgroundColor);
    }
}
