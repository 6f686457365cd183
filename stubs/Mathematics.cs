// Stand-in for Unity.Mathematics (float2 and noise.cnoise/cellular): small plain implementations.
using System;

namespace Unity.Mathematics;
#pragma warning disable CS8981

public struct float2
{
    public float x, y;
    public float2(float x, float y) { this.x = x; this.y = y; }
    public static implicit operator float2(UnityEngine.Vector2 v) => new(v.x, v.y);
}

public static class noise
{
    // Integer hash of a lattice point to a value in [0, 1).
    static float H(int x, int y, int s)
    {
        uint h = unchecked((uint)(x * 374761393 + y * 668265263 + s * 1442695041));
        h = (h ^ (h >> 13)) * 1274126177u;
        return ((h ^ (h >> 16)) & 0xFFFFFF) / 16777216f;
    }

    // Dot of the corner's unit gradient with the offset from that corner.
    static float G(int ix, int iy, float dx, float dy)
    {
        float a = H(ix, iy, 0) * 2f * MathF.PI;
        return MathF.Cos(a) * dx + MathF.Sin(a) * dy;
    }

    static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

    // Classic 2D Perlin noise, scaled to about [-1, 1]; 0 at every integer point.
    public static float cnoise(float2 p)
    {
        int ix = (int)MathF.Floor(p.x), iy = (int)MathF.Floor(p.y);
        float fx = p.x - ix, fy = p.y - iy, u = Fade(fx), v = Fade(fy);
        float a = G(ix, iy, fx, fy) + (G(ix + 1, iy, fx - 1, fy) - G(ix, iy, fx, fy)) * u;
        float b = G(ix, iy + 1, fx, fy - 1) + (G(ix + 1, iy + 1, fx - 1, fy - 1) - G(ix, iy + 1, fx, fy - 1)) * u;
        return (a + (b - a) * v) * 1.41421356f;
    }

    // Worley noise: distances to the nearest (x) and second nearest (y) feature point, one per cell.
    public static float2 cellular(float2 p)
    {
        int ix = (int)MathF.Floor(p.x), iy = (int)MathF.Floor(p.y);
        float f1 = float.MaxValue, f2 = float.MaxValue;
        for (int j = -2; j <= 2; j++)
            for (int i = -2; i <= 2; i++)
            {
                float dx = ix + i + H(ix + i, iy + j, 1) - p.x, dy = iy + j + H(ix + i, iy + j, 2) - p.y, d = dx * dx + dy * dy;
                if (d < f1) { f2 = f1; f1 = d; } else if (d < f2) f2 = d;
            }
        return new(MathF.Sqrt(f1), MathF.Sqrt(f2));
    }
}
