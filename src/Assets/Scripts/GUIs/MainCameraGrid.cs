using UnityEngine;

// Tool for dividing the screen into a grid of regions.
public class MainCameraGrid : MonoBehaviour {
	public Camera camera;
	public GameObject gridCell;
	public Canvas canvas;

	private int nrX = 7; // Nr regions in X-dir
	private int nrY = 7; // Nr regions in Y-dir

	public MainCameraGrid() {}

	// Use this for initialization of the script (not this object).
	void Start () {
		DrawGrid();
	}

	void DrawGrid()
	{
	}

	public Vector2 Region(Vector3 worldPos)
	{
		float m_x = 1.0f / nrX;
		float m_y = 1.0f / nrY;

		Vector3 v_pos = camera.WorldToViewportPoint(worldPos);
		// For example, x=0.5 gives 0.5/(1/7)=3.5, which becomes region 3. The cast truncates
		// toward zero, so points slightly left of or below the view still fall in region 0.
		Vector2 v_region = new Vector2((int)(v_pos.x / m_x), (int)(v_pos.y / m_y));

		return v_region;
	}

	public Vector3 RegionCenter(Vector2 region)
	{
		float m_x = 1.0f / nrX;
		float m_y = 1.0f / nrY;

		// Region (3,3) maps to viewport (3.5/7, 3.5/7) = (0.5, 0.5), the screen centre.
		Vector3 v_pos = new Vector3((region.x + 0.5f) * m_x,
									(region.y + 0.5f) * m_y,
									0.0f);
		Vector3 v_wpos = camera.ViewportToWorldPoint(v_pos);

		return v_wpos;
	}

	public Rect RegionRectangle(Vector2 region)
	{
		float m_x = 1.0f / nrX;
		float m_y = 1.0f / nrY;

		Vector3 v_pos = camera.ViewportToWorldPoint(new Vector3(m_x * region.x, m_y * region.y, 0.0f));
		Vector3 v_pos2 = camera.ViewportToWorldPoint(new Vector3(m_x * (region.x+1), m_y * (region.y+1), 0.0f));

		// Size comes from the opposite corner, so it is positive only while world x and y grow
		// with viewport x and y.
		Rect v_rect = new Rect(v_pos.x, v_pos.y, v_pos2.x - v_pos.x, v_pos2.y - v_pos.y);

		return v_rect;
	}
}
