using UnityEngine;

/// <summary>
/// With the default speed of −5 the offset falls by one every 5 s, wrapping from 0 back to 1.
/// </summary>
public class MapSpaUVAnimation : MonoBehaviour {

	private float offsetX;
	public float speed = -5.0f;

	public MeshRenderer spaMeshRenderer;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		
		offsetX += (Time.deltaTime / speed);
		if (offsetX > 1.0f)
		{
			offsetX = 0;
		}
		
		if(offsetX < 0.0f)
		{
			offsetX = 1.0f;
		}
		
		spaMeshRenderer.material.mainTextureOffset = new Vector2(offsetX, 0);
	}
}
