/*
 * Toggles isSelected on each pointer press, so clicks alternate selected and unselected.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuBoostClicked : MonoBehaviour, IPointerDownHandler {
    public bool isSelected;

    public void OnPointerDown(PointerEventData eventData) {
        isSelected = !isSelected;
    }
}
