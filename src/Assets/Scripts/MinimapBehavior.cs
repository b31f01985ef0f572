/*
 * Splits the minimap camera's view into an nrX by nrY grid of regions, 3 by 3 here, and moves the
 * main camera to whichever region is picked. Start draws the grid cells and centres the main
 * camera on region (startX, startY). AdjustCamera snaps a minimap screen point to its cell centre,
 * moves the main camera there and refits the border that outlines the main camera's view. The
 * other methods convert between world positions, region indices and region or map corners through
 * the minimap camera's viewport.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MinimapBehavior : MonoBehaviour {
    public Camera mainCamera;
    public int startX = 2;
    public int startY = 1;
    public Image border;
    public GameObject gridCell;
    public Canvas minimapCanvas;

    Tutorial1 tutorial1;
    int nrX = 3, nrY = 3;

    bool initialized;

	// Use this for initialization
	void Start () {
        // Draw the grid:
        DrawGrid();
        // Initialize the map to display the center region:
        Camera camera = GetComponent<Camera>();
        float distX = 1.0f / nrX;
        float distY = 1.0f / nrY;
        // With startX 2 and startY 1 the viewport point is (2/3 + 1/6, 1/3 + 1/6) = (0.833, 0.5),
        // the right-middle cell's centre, turned into screen coordinates because AdjustCamera
        // expects them.
        Vector3 vp = new Vector3(startX * distX + distX / 2, startY * distY + distY / 2, 0);
        Vector3 sp = camera.ViewportToScreenPoint(vp);
        AdjustCamera(sp);
        // tutorial1 is still null during the AdjustCamera call above, so the first move does not
        // notify the tutorial.
        tutorial1 = FindObjectOfType<Tutorial1>();
	}

    void MoveBorder() {
        // Move the main camera border:
		Transform mainCameraTransform = mainCamera.GetComponent<Transform>();
		Vector3 pos3d = mainCameraTransform.position;
        // make the borders a bit bigger, just so they actually contain altogether all the area that we want
        Vector3 offset = new Vector3(50, 50, 0);
		Vector3 min = mainCamera.ViewportToWorldPoint(new Vector2(0, 0)) - offset;
        Vector3 max = mainCamera.ViewportToWorldPoint(new Vector2(1, 1)) + offset;
        Camera camera = GetComponent<Camera>();
        // World corners become minimap screen pixels, then canvas units via the scale factor, then
        // are shifted by the minimap viewport's origin so the border sits relative to where the
        // minimap is drawn.
        Vector3 minScreenPos = camera.WorldToScreenPoint(min) / minimapCanvas.scaleFactor;
        Vector3 maxScreenPos = camera.WorldToScreenPoint(max) / minimapCanvas.scaleFactor;
        RectTransform borderTransform = border.GetComponent<RectTransform>();
        Vector3 printOrigin = camera.ViewportToScreenPoint(Vector3.zero) / minimapCanvas.scaleFactor;
        minScreenPos -= printOrigin;
        maxScreenPos -= printOrigin;
        borderTransform.anchoredPosition = minScreenPos;
        borderTransform.sizeDelta = maxScreenPos - minScreenPos;
    }
    
    void DrawGrid() {
        // Create the regions:
        Camera camera = GetComponent<Camera>();
        float distX = 1.0f / nrX;
        float distY = 1.0f / nrY;
        for (int j=0; j<nrY; j++) {
            for (int i=0; i<nrX; i++) {
                GameObject cellGameObj = Instantiate<GameObject>(gridCell);
                RectTransform cellTransform = cellGameObj.GetComponent<RectTransform>();
                cellTransform.SetParent(minimapCanvas.GetComponent<Transform>(), false);
                Vector3 cellMinWorldPosition = camera.ViewportToScreenPoint(new Vector3(i * distX, j * distY, 0));
                cellMinWorldPosition = cellMinWorldPosition / minimapCanvas.scaleFactor;
                Vector3 cellMaxWorldPosition = camera.ViewportToScreenPoint(new Vector3((i + 1) * distX, (j + 1) * distY, 0));
                // cellMaxWorldPosition is reused as the cell size: far corner minus near corner,
                // both in canvas units.
                cellMaxWorldPosition = cellMaxWorldPosition / minimapCanvas.scaleFactor - cellMinWorldPosition;
                Vector3 printOrigin = camera.ViewportToScreenPoint(Vector3.zero) / minimapCanvas.scaleFactor;
                cellMinWorldPosition = cellMinWorldPosition - printOrigin;
                cellTransform.anchoredPosition = new Vector2(cellMinWorldPosition.x, cellMinWorldPosition.y);
                cellTransform.sizeDelta = new Vector2(cellMaxWorldPosition.x, cellMaxWorldPosition.y);
            }
        }
    }
    
    public bool AdjustCamera(Vector3 pos) {
        // Get camera objects:
		Camera camera = GetComponent<Camera>();
		Transform mainCameraTransform = mainCamera.GetComponent<Transform>();
        // Get the selected viewport region:
		Vector3 vp = camera.ScreenToViewportPoint(pos);
        float distX = 1.0f / nrX;
        float distY = 1.0f / nrY;
        // Truncating by cell size and adding half a cell snaps to the cell centre: vp.x 0.7 gives
        // 0.7 / 0.333 = 2, so 2/3 + 1/6 = 0.833.
        vp.x = (((int)(vp.x / distX)) * distX) + distX / 2;
        vp.y = (((int)(vp.y / distY)) * distY) + distY / 2;
        // Move the world camera accordingly
		Vector3 worldPos = camera.ViewportToWorldPoint(vp);
        // A pick inside the region already shown returns false without moving; the first call
        // always moves because initialized is still false.
        if (Region(mainCameraTransform.position) == Region(worldPos) && initialized) {
            return false;
        }
        if (tutorial1 != null) {
            tutorial1.RegisterMinimapChange();
        }
        mainCamera.GetComponent<CameraShaker>().StopShake();
        mainCameraTransform.position = worldPos;
        MoveBorder();
        initialized = true;
        Record.Event("minimap", "", "", "", "", "");
        return true;
    }
    
    /// <summary>
    /// Floors the viewport position by cell size: viewport (0.5, 0.9) gives region (1, 2). Points
    /// outside the viewport give indices below 0 or at least nrX or nrY.
    /// </summary>
    public Vector2 Region(Vector3 worldPos) {
		Camera camera = GetComponent<Camera>();
        float distX = 1.0f / nrX;
        float distY = 1.0f / nrY;
        Vector3 pos = camera.WorldToViewportPoint(worldPos);
        Vector2 region = new Vector2(Mathf.Floor(pos.x/distX), Mathf.Floor(pos.y/distY));
        return region;
    }
    
	// Returns true IFF the mob is at least PARTIALLY inside the region: 
    public bool MobPartiallyInRegion(GameObject mob, Vector2 region) {
		GameObject hitArea = mob.transform.Find("HitArea").gameObject;
		Bounds rawMobBounds = hitArea.GetComponent<Collider2D>().bounds;     
		// The z centre is set to 0 to match the region bounds, which are built from Vector2
		// corners at z 0.
		Bounds mobBounds = new Bounds(new Vector3(rawMobBounds.center.x, rawMobBounds.center.y, 0), rawMobBounds.size);
		Camera camera = GetComponent<Camera>();
        Vector3 min = (Vector3)RegionMin(region);
        Vector3 max = (Vector3)RegionMax(region);
        Bounds regionBounds = new Bounds((max + min)/2, max - min);
        return regionBounds.Intersects(mobBounds);
    }
    
    public bool MobCompletelyInRegion(GameObject mob, Vector2 region) {
		GameObject hitArea = mob.transform.Find("HitArea").gameObject;
		Bounds rawMobBounds = hitArea.GetComponent<Collider2D>().bounds;     
		Bounds mobBounds = new Bounds(new Vector3(rawMobBounds.center.x, rawMobBounds.center.y, 0), rawMobBounds.size);
		Camera camera = GetComponent<Camera>();
        Vector3 min = (Vector3)RegionMin(region);
        Vector3 max = (Vector3)RegionMax(region);
        Bounds regionBounds = new Bounds((max + min)/2, max - min);
        return regionBounds.Contains(mobBounds.min) && regionBounds.Contains(mobBounds.max);
    }
    
    public Vector2 RegionMin(Vector3 worldPos) {
        Vector2 region = Region(worldPos);
        return RegionMin(region);
    }
    
    public Vector2 RegionMin(Vector2 region) {
		Camera camera = GetComponent<Camera>();
        float distX = 1.0f / nrX;
        float distY = 1.0f / nrY;
        // Region (1, 0) maps to viewport (1/3, 0), the lower-left world corner of that cell;
        // RegionMax uses index plus one for the upper-right corner.
        Vector3 p = camera.ViewportToWorldPoint(new Vector3(region.x * distX, region.y * distY, 0));
        return new Vector2(p.x, p.y);
    }

    public Vector2 RegionMax(Vector3 worldPos) {
        Vector2 region = Region(worldPos);
        return RegionMax(region);
    }

    public Vector2 RegionMax(Vector2 region) {
        Camera camera = GetComponent<Camera>();
        float distX = 1.0f / nrX;
        float distY = 1.0f / nrY;
        Vector3 p = camera.ViewportToWorldPoint(new Vector3((region.x + 1) * distX, (region.y + 1) * distY, 0));
        return new Vector2(p.x, p.y);
    }

    public Vector2 MapMin() {
        Camera camera = GetComponent<Camera>();
        Vector3 p = camera.ViewportToWorldPoint(new Vector3(0, 0, 0));
        return new Vector2(p.x, p.y);
    }

    public Vector2 MapMax() {
        Camera camera = GetComponent<Camera>();
        Vector3 p = camera.ViewportToWorldPoint(new Vector3(1, 1, 0));
        return new Vector2(p.x, p.y);
    }
    
    public bool InMap(Vector3 worldPos) {
        Vector2 min = MapMin();
        Vector2 max = MapMax();
        // Points on the edges count as inside the map.
        if (worldPos.x < min.x || worldPos.x > max.x || worldPos.y < min.y || worldPos.y > max.y) {
            return false;
        }
        return true;
    }

    public Vector2 RandomRegion() {
        // Next(n) returns 0 to n - 1, so the result is a valid region index.
        System.Random rnd = new System.Random(Globals.GetRndSeed());
        return new Vector2(rnd.Next(nrX), rnd.Next(nrY));
    }

    public Vector2 RegionMiddle(Vector2 region) {
        Camera camera = GetComponent<Camera>();
        float distX = 1.0f / nrX;
        float distY = 1.0f / nrY;
        Vector3 p = camera.ViewportToWorldPoint(new Vector3((region.x * distX) + (distX / 2), (region.y * distY) + (distY / 2), 0));
        return new Vector2(p.x, p.y);
    }
    
    public List<Vector2> GetAllRegions() {
        List<Vector2> regions = new List<Vector2>();
        // j supplies x and i supplies y, so regions come column by column: (0,0), (0,1), (0,2),
        // (1,0) and so on, nine in all.
        for (int j=0; j<nrX; j++) {
            for (int i=0; i<nrY; i++) {
               regions.Add(new Vector2(j, i));
            }
        }
        return regions;
    }
    
    public void RedrawGrid() {
        // Every child of the minimap canvas is destroyed, not only grid cells; Destroy takes
        // effect at frame end, so the old children remain until then alongside the new cells.
        foreach (Transform childObj in minimapCanvas.transform) {
            Destroy(childObj.gameObject);
        }
        DrawGrid();
        MoveBorder();
    }
}
