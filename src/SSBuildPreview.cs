/*
 * Drives the preview mesh shown while placing a piece. Awake caches its own MeshFilter and
 * MeshRenderer. A caller can swap in a mesh and materials, and then recolour every material slot
 * as a valid or invalid spot. Missing components are skipped without error.
 */
using UnityEngine;

public class SSBuildPreview : MonoBehaviour
{
	public Material ValidMaterial;
	public Material InvalidMaterial;

	// Private data
	private MeshFilter cachedMeshFilter;
	private MeshRenderer cachedMeshRenderer;

	#region MonoBehaviour Functions
	private void Awake()
	{
		cachedMeshFilter = GetComponent<MeshFilter>();
		cachedMeshRenderer = GetComponent<MeshRenderer>();
	}
	#endregion

	#region SSBuildPreview Functions
	public void SetMeshAndMaterials(Mesh mesh, Material[] mats)
	{
		if (cachedMeshFilter != null)
		{
			cachedMeshFilter.mesh = mesh;
		}

		if (cachedMeshRenderer != null)
		{
			cachedMeshRenderer.materials = mats;
		}
	} // SetMeshAndMaterials

	public void SetValidBuildLocation(bool valid)
	{
		Material newMat = valid ? ValidMaterial : InvalidMaterial;
		
		if (cachedMeshRenderer != null)
		{
			// The array is sized from the current slot count so every submesh is recoloured. For
			// example, three slots give three copies of newMat.
			Material[] mats = new Material[cachedMeshRenderer.sharedMaterials.Length];
			for (int i = 0; i < mats.Length; ++i)
			{
				mats[i] = newMat;
			}
			
			cachedMeshRenderer.materials = mats;
		}
	} // SetValidBuildLocation
	#endregion
} // class SSBuildPreview
