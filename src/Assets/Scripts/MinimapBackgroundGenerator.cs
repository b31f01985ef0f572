using System.IO;
using UnityEngine;

public class MinimapBackgroundGenerator : MonoBehaviour {

	private bool done;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
    
    void OnPostRender() {
        // The done flag limits the capture to the first rendered frame.
        if (done) {
            return;
        }
        done = true;
        Camera camera = GetComponent<Camera>();
        
        RenderTexture copyTexture = camera.targetTexture;
        RenderTexture.active = copyTexture;
 
        // This reads an 840 by 840 area, so the camera's target texture must be at least that
        // large.
        Texture2D texture = new Texture2D(840, 840, TextureFormat.RGB24, false);
        // Readpixels from left bottom corner
        texture.ReadPixels(new Rect(0, 0, 840, 840), 0, 0);
        RenderTexture.active = null; // added to avoid errors 

        byte[] bytes;
        bytes = texture.EncodeToPNG();
        int i = 5;
        File.WriteAllBytes("c:\\temp\\Minimap" + i + ".png", bytes);
    }
}
