/*
 * At Start, logs a mesh's vertices, normals and tangents. When tangents are missing or fewer than
 * the vertices, it writes one fixed tangent to every vertex instead. ForceNow carries an
 * InspectorButton attribute naming PressedForce, which does the same overwrite on demand.
 */
using UnityEngine;

public class MeshLog : MonoBehaviour
{
    public Vector4 ForcedTangents;
    
    [InspectorButton("PressedForce")]
    public bool ForceNow;
    
    private void Start()
    {
        MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
        if (meshFilter != null)
        {
            // sharedMesh is the mesh asset shared by every object using it, so forced tangents
            // change it for all of them.
            Mesh mesh = meshFilter.sharedMesh;
            Debug.Log("Mesh v: ");
            for (int i = 0; i < mesh.vertexCount; i++)
            {
                Debug.Log("v " + i + " = " + mesh.vertices[i].x + ", " + mesh.vertices[i].y + ", " + mesh.vertices[i].z);
            }
            for (int i = 0; i < mesh.normals.Length; i++)
            {
                Debug.Log("n " + i + " = " + mesh.normals[i].x + ", " + mesh.normals[i].y + ", " + mesh.normals[i].z);
            }
            // Per-vertex tangent logging runs only when there is at least one tangent per vertex.
            // Otherwise the tangents are overwritten, and the overwritten ones are not logged.
            if (mesh.tangents == null || mesh.tangents.Length < mesh.vertexCount)
            {
                PressedForce();
            }
            else
            {
                for (int i = 0; i < mesh.vertexCount; i++)
                {
                    Debug.Log("t " + i + " = " + mesh.tangents[i].x + ", " + mesh.tangents[i].y + ", " + mesh.tangents[i].z + ", " + mesh.tangents[i].w);
                }
            }
        }
    }

    public void PressedForce()
    {
        MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
        if (meshFilter != null)
        {
            Mesh mesh = meshFilter.sharedMesh;
            Debug.Log("FORCING TANGENTS");
            // Every vertex gets the same ForcedTangents value, including w, which Unity uses as
            // the bitangent sign.
            Vector4[] tangents = new Vector4[mesh.vertexCount];
            for (int i = 0; i < mesh.vertexCount; i++)
            {
                tangents[i] = ForcedTangents;
            }
            mesh.tangents = tangents;
        }
    }
    
    private void Update()
    {
    }
}
