/*
 * Global static state for the running game: the selected mode, difficulty, level, app, build
 * version and environment. It also holds fixed scene names, the list of modes offered, and their
 * display names. The scene properties switch on ActiveApp, but each switch has only a default
 * branch, so every value is fixed. Other classes read ActiveEnv; with Production as the default,
 * the sandbox logging in Attribution is skipped.
 */
namespace Tether
{
    public class AppModel
    {
        public static AppModel.Mode ActiveMode = Mode.ClassicEndless;
        public static GameModeModel.LevelDifficulty ActiveDifficulty = GameModeModel.LevelDifficulty.Easy;
        public static int ActiveLevel = 0;
        public static int ActiveDisplayLevel = 0;

        public static App ActiveApp = App.ColorSwitch;

        /// <summary>
        /// ToString on this version gives 1.15v175.
        /// </summary>
        public static AppVersion BuildVersion = new AppVersion(1, 15, 175);
        public static Environment ActiveEnv = Environment.Production;

        public enum App
        {
            ColorSwitch
        }
        public enum Environment
        {
            Sandbox,
            Production
        }
        public enum Mode
        {
            ClassicEndless, ClassicChallenge,
            /// <summary>
            /// Phoenix = 3 leaves the value 2 unnamed; the members after it count on from 3, so
            /// Lava is 27 and LavaEndless is 28. Adding a member in the middle shifts the value of
            /// every member after it.
            /// </summary>
            Phoenix = 3, PhoenixEndless, 
            Launch, LaunchEndless, 
            Brick, BrickEndless, 
            Rebound, ReboundEndless, 
            Gravity, GravityEndless, 
            Retro, RetroEndless, 
            Spring, SpringEndless, 
            Star, StarEndless, 
            LiteBrite, LiteBriteEndless, 
            Summer, SummerEndless,
            Paper, PaperEndless,
            WorldCup, WorldCupEndless,
            Lava, LavaEndless
        }

        public static string GameScene
        {
            get
            {
                switch (ActiveApp)
                {
                    default:
                        return "Scenes/switchGameScene";
                }
            }
        }
        public static string SplashScene
        {
            get
            {
                switch (ActiveApp)
                {
                    default:
                        return "switchSplashScene";
                }
            }
        }
        public static string HomeScene
        {
            get
            {
                switch (ActiveApp)
                {
                    default:
                        return "switchHomeScene";
                }
            }
        }
        public static string StoreScene
        {
            get
            {
                switch (ActiveApp)
                {
                    default:
                        return "switchStoreScene";
                }
            }
        }
        public static string ModeSelectScene
        {
            get
            {
                switch (ActiveApp)
                {
                    default:
                        return "switchModeSelectScene";
                }
            }
        }
        public static string EndlessModeSelectScene
        {
            get
            {
                switch (ActiveApp)
                {
                    default:
                        return "switchEndlessModeSelectScene";
                }
            }
        }
        public static string PhysicsTestScene
        {
            get
            {
                switch (ActiveApp)
                {
                    default:
                        return "switchPhysicsTestScene";
                }
            }
        }
        /// <summary>
        /// Unlike the other scene names, this one is not chosen through ActiveApp.
        /// </summary>
        public static string AchievementScene { get { return "achievementScene"; } }


        public static AppModel.Mode[] getActiveModes()
        {
            // A new array is built on every call; BrickEndless is left out of the list, although
            // the enum and ModeName both define it.
            return new Mode[]
            {
                Mode.ClassicEndless,
                Mode.ClassicChallenge,
                Mode.Phoenix, Mode.PhoenixEndless,
                Mode.Launch, Mode.LaunchEndless,
                Mode.Brick,
                Mode.Rebound, Mode.ReboundEndless,
                Mode.Gravity, Mode.GravityEndless,
                Mode.Retro, Mode.RetroEndless,
                Mode.Spring, Mode.SpringEndless,
                Mode.Star, Mode.StarEndless,
                Mode.LiteBrite, Mode.LiteBriteEndless,
                Mode.Summer, Mode.SummerEndless,
                Mode.Paper, Mode.PaperEndless,
                Mode.WorldCup, Mode.WorldCupEndless,
                Mode.Lava, Mode.LavaEndless
            };
        }

        public static string ModeName(AppModel.Mode mode)
        {
            // The level and endless variants of a mode share one label, and Summer shows as OCEAN
            // and WorldCup as GOAL. A value with no case, such as an int cast to 2, gives an empty
            // string.
            switch (mode)
            {
                case Mode.ClassicEndless: return "CLASSIC";
                case Mode.ClassicChallenge: return "CHALLENGE";
                case Mode.Phoenix: return "PHOENIX";
                case Mode.PhoenixEndless: return "PHOENIX";
                case Mode.Launch: return "LAUNCH";
                case Mode.LaunchEndless: return "LAUNCH";
                case Mode.Brick: return "BRICK";
                case Mode.BrickEndless: return "BRICK";
                case Mode.Rebound: return "REBOUND";
                case Mode.ReboundEndless: return "REBOUND";
                case Mode.Gravity: return "GRAVITY";
                case Mode.GravityEndless: return "GRAVITY";
                case Mode.Retro: return "RETRO";
                case Mode.RetroEndless: return "RETRO";
                case Mode.Spring: return "SPRING";
                case Mode.SpringEndless: return "SPRING";
                case Mode.Star: return "STAR";
                case Mode.StarEndless: return "STAR";
                case Mode.LiteBrite: return "LITEBRITE";
                case Mode.LiteBriteEndless: return "LITEBRITE";
                case Mode.Summer: return "OCEAN";
                case Mode.SummerEndless: return"OCEAN";
                case Mode.Paper: return "PAPER";
                case Mode.PaperEndless: return "PAPER";
                case Mode.WorldCup: return "GOAL";
                case Mode.WorldCupEndless: return "GOAL";
                case Mode.Lava: return "LAVA";
                case Mode.LavaEndless: return "LAVA";
                default: return string.Empty;
            }
        }

        public static string AppTrackingLink()
        {
            // Returns a fixed store page address for the Android package, whatever the value of
            // ActiveApp.
            return "https://play.google.com/store/apps/details?id=com.colorswitch.switch2";
        }

        public static string FacebookPageURL()
        {
            // Returns a fixed app-scheme URI for a page; it does not change with ActiveApp.
            return "fb://page/000000000000000";
        }
    }
}
