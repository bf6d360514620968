using System;

namespace IxveToPlayer
{
    /// <summary>
    /// The Player's options: values that MainMenuScene's Inspector sets in Unity where a run needs another one.
    /// The setting IXVETO_API_ROOT (an environment variable) points BaseApiManager's Local environment at a
    /// game server and makes it the active one.
    /// </summary>
    public sealed class PlayerOptions
    {
        public const string ApiRootVariable = "IXVETO_API_ROOT";

        public const string Usage =
            "usage: Player [--desktop-host] [--asset-bundles] [--older-sign-in] [--offline-mode] [--spectator-local] [--ai-driver] [--track-length METRES]\n" +
            "  --desktop-host   CommunicationManager.isCommunicate: the game is hosted by the desktop app over the FlutterUnityPipe pipe\n" +
            "  --asset-bundles  GameSessionManager.isAssetBundleMode: cars, drivers and tracks come from downloaded asset bundles\n" +
            "  --older-sign-in  the older sign-in panels (e-mail and password, phone OTP, guest) are shown\n" +
            "  --offline-mode   GameSessionManager.isOfflineMode: the Launcher asks for a match code and a player display id (quick mode)\n" +
            "  --spectator-local GameSessionManager.isSpectatorLocal: the Launcher asks for the match code to spectate\n" +
            "  --ai-driver      the local car is driven by its own Car_AI once the race starts (a driver at the wheel)\n" +
            "  --track-length M the track scenes are generated M metres long instead of their preset's length\n" +
            "setting: " + ApiRootVariable + "=http://127.0.0.1:3006/api/ points the game at that server (Local environment)";

        /// <summary>CommunicationManager.isCommunicate (desktop-host mode).</summary>
        public bool DesktopHost;

        /// <summary>GameSessionManager.isAssetBundleMode.</summary>
        public bool AssetBundleMode;

        /// <summary>The older sign-in panels' objects are active in MainMenuScene.</summary>
        public bool OlderSignIn;

        /// <summary>GameSessionManager.isOfflineMode (the Launcher's quick mode).</summary>
        public bool OfflineMode;

        /// <summary>GameSessionManager.isSpectatorLocal (the Launcher's match-code spectator pop-up).</summary>
        public bool SpectatorLocal;

        /// <summary>The local car is driven by its Car_AI round the track, as a player at the wheel would drive it.</summary>
        public bool AiDriver;

        /// <summary>The generated tracks' length in metres (0: each preset's own).</summary>
        public float TrackLength;

        /// <summary>The game server's API root (IXVETO_API_ROOT); null keeps the code's own environment.</summary>
        public string ApiRoot;

        public bool Help;

        public static PlayerOptions Parse(string[] args)
        {
            var o = new PlayerOptions { ApiRoot = Environment.GetEnvironmentVariable(ApiRootVariable) };
            if (string.IsNullOrWhiteSpace(o.ApiRoot)) o.ApiRoot = null;
            args = args ?? Array.Empty<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                switch (a)
                {
                    case "--ai-driver": o.AiDriver = true; break;
                    case "--track-length":
                        if (i + 1 >= args.Length || !float.TryParse(args[++i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out o.TrackLength))
                            throw new ArgumentException("--track-length needs a length in metres");
                        break;
                    case "--desktop-host": o.DesktopHost = true; break;
                    case "--asset-bundles": o.AssetBundleMode = true; break;
                    case "--older-sign-in": o.OlderSignIn = true; break;
                    case "--offline-mode": o.OfflineMode = true; break;
                    case "--spectator-local": o.SpectatorLocal = true; break;
                    case "-h":
                    case "--help": o.Help = true; break;
                    default: throw new ArgumentException("unknown option: " + a);
                }
            }
            return o;
        }
    }
}
