using UnityEngine;

//This class is no longer used by Ammo, but it's used by the Boss
public class GetAmmo : MonoBehaviour
{
    private int ammo;

    void Start()
    {
    }

    void Update()
    {
        
    }

}
