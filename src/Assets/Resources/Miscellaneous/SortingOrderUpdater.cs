/*
 * Each frame sets the sprite's sorting order from its height so lower objects draw in front; a
 * bottom edge at y 250.7 gives -250.
 */
using UnityEngine;

public class SortingOrderUpdater : MonoBehaviour {
    public SpriteRenderer alwaysInFront;
    public int offsetY;

    // Update is called once per frame
    void Update () {
        int sortingOrder;
        var bounds = GetComponent<SpriteRenderer>().bounds;
        sortingOrder = -(int)bounds.min.y;
        if (offsetY != 0) {
            sortingOrder = -(int)transform.position.y - offsetY;
        }
        if (alwaysInFront) {
            // The clamp keeps it at least one order behind alwaysInFront.
            sortingOrder = Mathf.Min(sortingOrder, alwaysInFront.sortingOrder - 1);
        }
        GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;
    }
}
