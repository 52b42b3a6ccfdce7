using UnityEngine;

/// <summary>
/// Shows the phone camera's image on this object's material (the back sphere).
/// </summary>
public class WebCam : MonoBehaviour
{
	public static WebCam Instance;

	public WebCamTexture WebCTexture;

	void Awake()
	{
		Instance = this.gameObject.GetComponent<WebCam>();
	}

	void Start()
	{
		WebCTexture = new WebCamTexture();
		this.gameObject.GetComponent<MeshRenderer>().material.mainTexture = WebCTexture;
		WebCTexture.Play();
	}
}
