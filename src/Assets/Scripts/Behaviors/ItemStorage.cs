using UnityEngine;

/// <summary>
/// Unity creates this component itself, so its constructor stays parameterless.
/// </summary>
public class ItemStorage : MonoBehaviour {

	public ItemStorage() {}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void Add(string item, int quantity) {}
}
