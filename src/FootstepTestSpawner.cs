using UnityEngine;

public class FootstepTestSpawner : MonoBehaviour
{
    private bool nextIsLeft;
    private Vector3 lastPosition;

    public float Distance;
    public float Duration;

    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        // Drops one footprint each time the object has moved more than Distance since the last
        // step, alternating feet.
        if (Vector3.Distance(transform.position, lastPosition) > Distance)
        {
            Vector3 direction = transform.position - lastPosition;
            lastPosition = transform.position;

            // Random ids can collide with a live one, and the spawn is then silently skipped. The
            // pair name "default" must exist in PairOfFootsList.
            FootstepManager.Instance.SpawnStep((uint)Random.Range(0, 10000), Time.frameCount, "default", lastPosition, 1.0f, Duration, nextIsLeft, direction);

            nextIsLeft = !nextIsLeft;
        }
    }
}
