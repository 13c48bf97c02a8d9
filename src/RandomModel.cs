using UnityEngine;

public class RandomModel
{
    public RandomModel()
    {
    }

    public static bool Bool()
    {
        // True for roughly half of draws, since Value is spread over 0 to just under 1.
        return 0.5f < Value();
    }

    public static float Value()
    {
        // Note: Unity include an upper bound, but a lower one. supposedly inclusive, but in reality:
        // [min, max), "min inclusive, max exclusive"
        // We want an inclusive 0-1 range that won't ever print as 1
        return UnityEngine.Random.value * 0.999999f;
    }

    // Return [min, max) - "inclusive min exclusive max"
    public static float Range(float min, float max)
    {
        float val = Value();
        return min + val * (max - min);
    }

    // Return [min, max) - "inclusive min exclusive max"
    public static int Range(int min, int max)
    {
        float val = Value();
        // The int cast truncates, so Range(0, 3) yields 0, 1 or 2.
        return min + (int)(val * (max - min));
    }
    public static int Range(int max)
    {
        float val = Value();
        // Same truncation as above: Range(4) yields 0 to 3.
        return (int)(val * max);
    }

    // Note: doesn't reseed with Random.value, unlike UnityEngine.Random.  It can't, they do some rounding and preadjusment first.
    // Whatever the state is comes out, we set it as the seed intact, which means it'll be the next likely unique value in the sequence.
    public static void SetSeed(int seed)
    {
        // Resets Unity's shared generator, so all later Random draws anywhere follow this seed.
        UnityEngine.Random.InitState(seed);
    }

    public static UnityEngine.Random.State GetState()
    {
        return UnityEngine.Random.state;
    }

    // NOTE: for seeded init, the ranges are INCLUSIVE (in set on init, meaning within a given run)

    // Return [0, 1] - "inclusive min inclusive max"
    public static float SeededValue()
    {
        // Unlike Value, this is unscaled and can return exactly 1.
        return UnityEngine.Random.value;
    }

    // Return [min, max] - "inclusive min inclusive max"
    public static float SeededRange(float min, float max)
    {
        float val = SeededValue();
        return min + val * (max - min);
    }

    // Return [min, max] - "inclusive min inclusive max"
    public static int SeededRange(int min, int max)
    {
        float val = SeededValue();
        // Because of truncation, max comes out only when the value is exactly 1.
        return min + (int)(val * (max - min));
    }
}
