using UnityEngine;

public class TimeModelUpdater : MonoBehaviour
{
    // Reset at start of a game session
    void Awake()
    {
        // Zeroes every channel when this object wakes, so time-since-load counts from here.
        Tether.TimeModel.Instance.resetTimeSinceLoad(Tether.TimeModel.Channel.All);
    }

    // Counter update happens at the start of all Update calls,
    // waiting for an asyc replacement to avoid having to declare it's execution order.
    void Update()
    {
        Tether.TimeModel.Instance.updateTimeSinceLoad();
    }

    void FixedUpdate()
    {
        // Advances the fixed clocks once per physics step.
        Tether.TimeModel.Instance.updateFixedCounter();
    }
}
