/*
 * Scrolls two meshes' textures vertically, one at a time. offsetY grows by deltaTime/speed, so at
 * speed 3 a pass from 0 to 1 takes about three seconds. Each wrap hands the scrolling to the other
 * mesh, which kept its last offset in the meantime.
 */
using UnityEngine;

public class MapHauteUVAnimation : MonoBehaviour {
	
	private float offsetY;
	public float speed = 3.0f;
	public MeshRenderer MeshFirst;
	public MeshRenderer MeshSecond;
	
	private bool isPlayMeshFirst = true;
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
		
		offsetY += (Time.deltaTime / speed);
        if (offsetY > 1.0f)
		{
			offsetY = 0;
			isPlayMeshFirst = !isPlayMeshFirst;
		}
		
		if(offsetY< 0.0f)
		{
			offsetY = 1.0f;
			isPlayMeshFirst = !isPlayMeshFirst;
		}
		
		if(isPlayMeshFirst)
		{
			MeshFirst.material.mainTextureOffset = new Vector2(0, offsetY);
			
		}
		else
		{
			MeshSecond.material.mainTextureOffset = new Vector2(0, offsetY);
			
		}
	}
}
