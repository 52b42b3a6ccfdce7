/*
 * Builds a latitude/longitude sphere mesh in Start, assigns it to this object's MeshFilter, then
 * scales the object to 40 units, tilts it 90 degrees about X and moves it to the origin.
 */
using UnityEngine;

public class SphereCreatorScript : MonoBehaviour {
	public int size = 45;
	
	// Use this for initialization
	void Start () {
		
		Mesh newMesh = new Mesh();
		newMesh.name = "ScriptedSphere";
		
		// Longitude i runs through 0..2*size, a full turn, and latitude j through 0..size, pole to
		// pole. With size 45 that is 91 * 46 = 4186 vertices, and the last column repeats the
		// first so that U can run from 1 to 0.
		Vector3[] newVertices = new Vector3[(size+1)*(size*2+1)];
		Vector2[] newUVs = new Vector2[(size+1)*(size*2+1)];
		
		int[] newIndices = new int[(size*size*2) * 6];
		
		float stepRad = Mathf.PI / size;
		
		for(int i = 0; i <= size*2; i++)
		{
			for(int j = 0; j <= size; j++)
			{
				newVertices[i+j*(size*2+1)] = new Vector3(-Mathf.Cos(i * stepRad + Mathf.PI / 2) * Mathf.Cos(j * stepRad - Mathf.PI / 2),
					Mathf.Sin(i * stepRad + Mathf.PI / 2) * Mathf.Cos(j * stepRad - Mathf.PI / 2),
					Mathf.Sin(j * stepRad - Mathf.PI / 2));
				newUVs[i+j*(size*2+1)] = new Vector2(1f-(float)i/(size*2), (float)j/size);
				// Quads exist only between neighbouring columns and rows, giving size*2 * size
				// quads with 6 indices each.
				if(i < size*2 && j < size)
				{
					newIndices[0+6*(i+j*(size*2))] = i+j*(size*2+1);
					newIndices[1+6*(i+j*(size*2))] = i+1+(j+1)*(size*2+1);
					newIndices[2+6*(i+j*(size*2))] = i+(j+1)*(size*2+1);
					
					
					
					newIndices[3+6*(i+j*(size*2))] = i+j*(size*2+1);
					newIndices[4+6*(i+j*(size*2))] = i+1+j*(size*2+1);
					newIndices[5+6*(i+j*(size*2))] = i+1+(j+1)*(size*2+1);
				}
			}
		}
		
		newMesh.vertices = newVertices;
		newMesh.uv = newUVs;
		newMesh.triangles = newIndices;
		newMesh.RecalculateNormals();
		
		gameObject.GetComponent<MeshFilter>().mesh = newMesh;
		transform.localScale = Vector3.one * 40;
		transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		transform.position = Vector3.zero;
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
