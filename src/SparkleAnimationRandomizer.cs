/*
 * Gives each sparkle a random animation speed between 0.8 and 1.2 so sparkles do not play in step.
 */
using UnityEngine;

public class SparkleAnimationRandomizer : MonoBehaviour
{
    void Start()
    {
        GetComponent<Animator>().speed = Random.Range(.8f, 1.2f);
    }
}
