/*
 * An empty component; its Awake method has no statements.
 */
using UnityEngine;

public class PlayerAttacker : MonoBehaviour
{
    void Awake()
    {

    }
}
