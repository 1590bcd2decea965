/*
 * Centres this particle system between p1 and p2 and sets its shape's x scale from the larger
 * half-extent of the box the two points span.
 */
using UnityEngine;

public class AutoFitSelfPullFlyTrail : MonoBehaviour
{

    ParticleSystem ps;

    [SerializeField]
    Transform p1, p2;

    void Adjust()
    {
        float width, height;

        width = (Mathf.Max(p1.position.x, p2.position.x) - Mathf.Min(p1.position.x, p2.position.x))/2;
        height = (Mathf.Max(p1.position.y, p2.position.y) - Mathf.Min(p1.position.y, p2.position.y))/2;

        

        ps = GetComponent<ParticleSystem>();
        ParticleSystem.ShapeModule psModule = ps.shape;

        transform.position = (p1.position + p2.position) / 2;

        // For example, p1 (0,0) and p2 (4,2) give width 2 and height 1, so the x scale is 2 times
        // localScale.x.
        if (width > height)
        {
            psModule.scale = new Vector3(width*transform.localScale.x, .2f, .23f);
        }

        else
        {
            psModule.scale = new Vector3(height*transform.localScale.x, .2f, .23f);
        }
    }
}
