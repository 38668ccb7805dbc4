/*
 * Contract that turns a 2D vertex array into an integer index array.
 */
using UnityEngine;

public interface IRageTriangulator
{
    int[] Triangulate(Vector2[] verts);
}
