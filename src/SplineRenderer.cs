using UnityEngine;

public class SplineRenderer : MonoBehaviour
{
    public BezierSpline spline;

    [Header("Sprite Style")]
    public GameObject spritePrefab;
    public int spriteCount;              // Use either a sprites or lines mode, as a baseline
    GameObject[] children;

    [Header("Line Style")]
    public LineRenderer line;

    private void Start()
    {
        // call in order
        if (spline == null)
            return;

        // The sprite and line modes are independent, and both run if both are configured.
        if(spritePrefab != null && spriteCount > 0)
        {
            populateSprites();
        }
        if(line != null)
        {
            populateLine();
        }
    }

    void populateSprites()
    {
        // Runs once: later calls keep the existing children.
        if (children != null)
            return;

        // Populate sprite children
        Transform parent = transform;
        children = new GameObject[spriteCount];         // Only once
        for(int i = 0; i < spriteCount; ++i)
        {
            // Start an instance
            float t = (float)i / (float)spriteCount;
            GameObject child = Instantiate(spritePrefab);
            children[i] = child;
            Transform childTrans = child.transform;
            // Parented without keeping world position, then placed at the world-space point.
            childTrans.SetParent(parent, false);
            childTrans.position = spline.GetPoint(t);
        }
    }

    void populateLine()
    {
        // Populate LineRenderer positions
        for (int i = line.positionCount, t = 0; t < i; ++t)
        {
            // With 5 positions, the points sample t = 0, 0.25, 0.5, 0.75 and 1.
            float point = (float)t / (float)Mathf.Max(i - 1, 1);
            Vector3 here = spline.GetPoint(point);
            line.SetPosition(t, here);
        }
    }
}
