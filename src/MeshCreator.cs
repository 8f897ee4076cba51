/*
 * Converts a binary mesh record into a Unity mesh on the given MeshFilter. It reads a 34-byte
 * header, then the vertices and 16-bit triangle indices, derives UVs from each vertex's x and z,
 * and recalculates bounds and normals. It returns false without filling the mesh when the data is
 * shorter than the header, a count is not positive, or the body is too short for the counts.
 */
using UnityEngine;

public class MeshCreator
{

    public MeshCreator()
    {
    }

    public static bool CreateMeshYUP(byte[] bytes, MeshFilter mf)
    {
        int idx = 0;

        int numVerts = 0;
        int numTris = 0;
        double minX, minY, spaceSize;

        // Header: two flag bytes, two Int32 counts and three doubles
        if (bytes == null || bytes.Length < 34)
        {
            return false;
        }

        // The header is 1 + 4 + 4 + 8 + 8 + 8 + 1 = 34 bytes, which matches the length check
        // above.
        byte hdr = bytes[idx++]; // Read over the header byte

        Mesh m = mf.mesh;

        numVerts = System.BitConverter.ToInt32(bytes, idx);
        idx += 4;

        numTris = System.BitConverter.ToInt32(bytes, idx);
        idx += 4;

        minX = System.BitConverter.ToDouble(bytes, idx);
        idx += 8;

        minY = System.BitConverter.ToDouble(bytes, idx);
        idx += 8;

        spaceSize = System.BitConverter.ToDouble(bytes, idx);
        idx += 8;

        byte hdr2 = bytes[idx++]; // Read over the second header byte

        if (numVerts <= 0 || numTris <= 0)
        {
            return false;
        }

        // Each vertex takes three floats and each triangle three UInt16 indices
        long remaining = bytes.Length - idx;
        long vertBytes = (long)numVerts * 12;
        long triBytes = (long)numTris * 6;
        if (vertBytes > remaining || triBytes > remaining - vertBytes)
        {
            return false;
        }

        Vector3[] verts = new Vector3[numVerts];

        for (int ii = 0; ii < numVerts; ii += 1)
        {
            verts[ii] = new Vector3();
            verts[ii].x = System.BitConverter.ToSingle(bytes, idx);
            idx += 4;

            // The record stores the vertical coordinate third, so the second float is read into z
            // and the third into y, making the mesh Y-up.
            verts[ii].z = System.BitConverter.ToSingle(bytes, idx);
            idx += 4;
            
            verts[ii].y = System.BitConverter.ToSingle(bytes, idx);
            idx += 4;
        }

        Vector2[] uv = new Vector2[numVerts];

        for (int ii = 0; ii < numVerts; ++ii)
        {
            // UVs scale x and z by spaceSize. Example: spaceSize 256 and x 128 give u 0.5.
            uv[ii] = new Vector2(verts[ii].x / (float)spaceSize, verts[ii].z / (float)spaceSize);
        }

        int[] tris = new int[numTris * 3];

        try
        {
            for (int ii = 0; ii < tris.Length; ii += 3)
            {
                // Indices are 16-bit, so only the first 65536 vertices can be referenced. The
                // second and third indices are swapped, which reverses the stored winding order.
                tris[ii] = (int)System.BitConverter.ToUInt16(bytes, idx);
                idx += 2;
                tris[ii + 2] = (int)System.BitConverter.ToUInt16(bytes, idx);
                idx += 2;
                tris[ii + 1] = (int)System.BitConverter.ToUInt16(bytes, idx);
                idx += 2;
            }
        }

        catch (System.Exception e){
            Debug.Log(e.Message + bytes.Length + " " + idx);
        }

        m.vertices = verts;
        m.uv = uv;
        m.triangles = tris;

        m.RecalculateBounds();
        m.RecalculateNormals();

        mf.mesh = m;
        GlobalSettings.Instance.MeshesLoaded++;

        return true;
    }
}
