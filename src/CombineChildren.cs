/*
 * Merges the meshes of this object and its children into one mesh per material at Start, hiding
 * the source renderers. Each mesh filter with an enabled renderer adds one instance per material
 * slot, grouped in a table keyed by material. With a single material the result goes onto this
 * object, otherwise each material gets its own child object.
 */
using System;
using System.Collections;
using UnityEngine;

[AddComponentMenu ("Mesh/Combine Children")]
public class CombineChildren : MonoBehaviour {
	public bool generateTriangleStrips = true;

	void Start () {
        MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
        Matrix4x4 myTransform = transform.worldToLocalMatrix;
        Hashtable materialToMesh = new Hashtable();

        for (int i = 0; i < filters.Length; i++)
        {
            MeshFilter filter = filters[i];
            Renderer curRenderer = filters[i].GetComponent<Renderer>();
            MeshCombineUtility.MeshInstance instance = new MeshCombineUtility.MeshInstance();
            instance.mesh = filter.sharedMesh;
            if (curRenderer != null && curRenderer.enabled && instance.mesh != null)
            {
                // Maps the child's mesh into this object's local space, so the combined mesh lines
                // up without extra transforms.
                instance.transform = myTransform * filter.transform.localToWorldMatrix;

                Material[] materials = curRenderer.sharedMaterials;
                for (int m = 0; m < materials.Length; m++)
                {
                    // Material slots past the last submesh reuse it: three materials on a
                    // two-submesh mesh map to submeshes 0, 1, 1.
                    instance.subMeshIndex = Math.Min(m, instance.mesh.subMeshCount - 1);

                    ArrayList combinable = (ArrayList)materialToMesh[materials[m]];
                    if (combinable != null)
                        combinable.Add(instance);
                    else
                    {
                        combinable = new ArrayList();
                        combinable.Add(instance);
                        materialToMesh.Add(materials[m], combinable);
                    }
                }
                // The source renderer is hidden so the geometry is not drawn twice.
                curRenderer.enabled = false;
            }
        }

        foreach (DictionaryEntry de in materialToMesh)
        {
            ArrayList elements = (ArrayList)de.Value;
            MeshCombineUtility.MeshInstance[] instances = (MeshCombineUtility.MeshInstance[])elements.ToArray(typeof(MeshCombineUtility.MeshInstance));

            // The check is on the total number of materials, so every group takes the same branch.
            if(materialToMesh.Count == 1)
            {
                // We have only one base material on all childs so combine into this gameObject
                if (GetComponent(typeof(MeshFilter)) == null)
                    gameObject.AddComponent(typeof(MeshFilter));

                if (GetComponent("MeshRenderer") == null)
                    gameObject.AddComponent<MeshRenderer>();

                MeshFilter filterToUse = (MeshFilter)GetComponent(typeof(MeshFilter));

                filterToUse.mesh = MeshCombineUtility.Combine(instances, generateTriangleStrips);

                GetComponent<Renderer>().material = (Material)de.Key;
                GetComponent<Renderer>().enabled = true;
            }
            else
            {
                //We have multiple materiasl to take care off
                //Create Child Objects!!!

                GameObject go = new GameObject("Combined mesh");
                // An identity local transform keeps the local-space mesh in place; the child is
                // made after collection, so it is never combined itself.
                go.transform.parent = transform;
                go.transform.localScale = Vector3.one;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localPosition = Vector3.zero;
                
                go.AddComponent(typeof(MeshFilter));
                go.AddComponent<MeshRenderer>();
                go.GetComponent<Renderer>().material = (Material)de.Key;
                MeshFilter filterToUse = (MeshFilter)go.GetComponent(typeof(MeshFilter));
                filterToUse.mesh = MeshCombineUtility.Combine(instances, generateTriangleStrips);
            }
            
        }
	}

}
