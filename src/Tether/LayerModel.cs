using UnityEngine;

namespace Tether
{
    // Physics layers and the masks built from them. Obstacles sit on the Default layer (0) or
    // the Obstacles layer (8); the camera boundaries use 9 (collide with everything) and 18
    // (balls only); balls use 14.
    public static class LayerModel
    {
        public enum Presets
        {
            Obstacles,
            Boundary
        }

        public const int DefaultLayer = 0;
        public const int ObstaclesLayer = 8;
        public const int BoundaryLayer = 9;
        public const int BallsLayer = 14;
        public const int BoundaryBallsOnlyLayer = 18;

        // Every layer.
        public static int All
        {
            get { return ~0; }
        }

        public static int MaskIn(Presets p)
        {
            switch (p)
            {
                case Presets.Obstacles:
                    return (1 << DefaultLayer) | (1 << ObstaclesLayer);
                case Presets.Boundary:
                    return (1 << BoundaryLayer) | (1 << BoundaryBallsOnlyLayer);
                default:
                    return 0;
            }
        }
    }
}
