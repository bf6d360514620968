using System;
using System.Linq;

namespace IxveToPlayer
{
    /// <summary>
    /// Where the API singletons live. They are not kept across scene loads, so each scene holds the ones its
    /// scripts call: the race calls its own in the track scene, the PC launcher (IxveTo.MainUtility) its own in
    /// Launcher; MainMenuScene holds all the others.
    /// </summary>
    internal static class Apis
    {
        /// <summary>Called by IxveTo.MainUtility and its waiting screen; they read its fields every frame.</summary>
        public static readonly Type[] Launcher =
        {
            typeof(GetTournamentDetailForOfflineMode), typeof(GetParticipantAPIListForOfflineMode), typeof(GetTournamentsListAPI),
            typeof(LoginSingleWindowPlayerAPI), typeof(MatchStatusAPI), typeof(GetParticipantsAPI), typeof(GetParticipantsListAPIController),
        };

        /// <summary>Called by the race: Race_Manager, Checkpoint_Trigger.</summary>
        public static readonly Type[] Race =
        {
            typeof(GetParticipantsAPI), typeof(StartMatchAPI), typeof(PlayerProgressUpdateAPI), typeof(PlayerResultUpdateAPI),
            typeof(HostFinalResultUpdateAPI), typeof(PlayerDisconnectAndReconnectAPI), typeof(SpectatorModeResultsAPI),
            typeof(FreePlayUpdateResultAPI),
        };

        /// <summary>Called by the separate garage scenes (my cars, customise).</summary>
        public static readonly Type[] Garage =
        {
            typeof(GetUserCarListAPI), typeof(UseInCarAPI), typeof(UpdateCustomizedCarAPI), typeof(AddCarListAPI),
        };

        static readonly string[] LauncherOnly = { nameof(GetTournamentDetailForOfflineMode), nameof(GetParticipantAPIListForOfflineMode), nameof(GetTournamentsListAPI), nameof(LoginSingleWindowPlayerAPI), nameof(MatchStatusAPI) };

        /// <summary>Every API singleton but the launcher's own.</summary>
        public static Type[] Menu => typeof(BaseApiManager).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(BaseApiManager)) && !t.IsAbstract && !LauncherOnly.Contains(t.Name))
            .OrderBy(t => t.Name).ToArray();

        /// <summary>One object each under an "APIs" object.</summary>
        public static UnityEngine.Transform Add(Type[] apis)
        {
            var root = Kit.Go("APIs");
            foreach (var t in apis) Kit.Go(t.Name, root.transform, false, t);
            return root.transform;
        }
    }
}
