/*
 * Spawns numBalls objects from FX.instance at one point, gives each the default or a random
 * material and an optional uniform scale, and launches each with a velocity drawn per axis between
 * forceMin and forceMax.
 */
using Tether;
using UnityEngine;

public class FireworkEffect : MonoBehaviour
{
    public Vector3 startPos;
    public Vector3 endPos;

    public Material     defaultMaterial;
    /// <summary>
    /// Indexed with RandomModel.Range(0, Length), so it needs at least one entry whenever
    /// randomColor is set.
    /// </summary>
    public Material[]   randomMaterials;

    public float    moveSpeed = 1.0f;
    public Vector3  forceMin = new Vector3(-10, -10, -5);
    public Vector3  forceMax = new Vector3(10, 20, 5);


    public void play(Vector3 pos, float scaleOverride, int numBalls, bool randomColor=false)
    {
        // Spawn a bunch of balls...
        for (int i = 0; i < numBalls; ++i)
        {
            GameObject obj = FX.instance.spawnBall(randomColor);
            Transform objTrans = obj.transform;
            MeshRenderer renderer = obj.GetComponent<MeshRenderer>();
            if (renderer != null)
            {
                if (randomColor)
                {
                    int randIndex = RandomModel.Range(0, randomMaterials.Length);
                    renderer.material = randomMaterials[randIndex];
                }
                else
                {
                    renderer.material = defaultMaterial;
                }
            }

            // Zero or less keeps whatever scale the spawned object already has.
            if (scaleOverride > 0.0f)
            {
                objTrans.localScale = Vector3.one * scaleOverride;
            }

            // Every ball starts at the same point; the spread comes only from the velocities.
            objTrans.position = pos;

            Rigidbody bodyA = obj.GetComponent<Rigidbody>();
            if (bodyA != null)
            {
                // One lerp factor per axis, so velocities fill the box from forceMin to forceMax.
                Vector3 forces = new Vector3(Mathf.Lerp(forceMin.x, forceMax.x, RandomModel.Value()), Mathf.Lerp(forceMin.y, forceMax.y, RandomModel.Value()), Mathf.Lerp(forceMin.z, forceMax.z, RandomModel.Value()));
                bodyA.velocity = forces;
            }
        }
    }
}
