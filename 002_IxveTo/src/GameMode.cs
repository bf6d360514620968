/// <summary>
/// The kind of race the session is set up for, kept in GameSessionManager.currentGameMode.
/// The six first names are the modes the screens set: Compete on every tournament check-in
/// (knockout and group stages, raced in a Photon room), Practice from free play, the two
/// Training modes from a free-play track, and the two QuickRace modes for the time-trial and
/// window stages (a solo race whose result goes to the host summary).
/// </summary>
public enum GameMode
{
    Compete,
    Practice,
    Training_HotLap,
    Training_TimeTrial,
    QuickRace_HotLap,
    QuickRace_TimeTrial,

    /// <summary>
    /// The mode for which the lobby stretches Photon's disconnect timeouts. No screen sets it.
    /// </summary>
    Offline,

    /// <summary>
    /// The Photon tournament race under the names its race branches read it by: photon
    /// ownership, room properties, host summary, match timer and the race-start RPCs all
    /// belong to the race that Compete sets up.
    /// </summary>
    Online_MultiplayerLeague = Compete,
    Multiplayer = Compete,
    MULTIPLAYER = Compete,
    multiPlayer = Compete,
    MultiplayerOnline = Compete,
    MultiPlayerRace = Compete,
    MultiPlayerWindowGame = Compete,
    TimeTrialMultiPlayer = Compete,
    Tournament = Compete,
    GrandPrix = Compete,
    TrainingMode = Compete,
    Training = Compete,
    PlayOnline = Compete,

    /// <summary>The free practice drive, under the name the car-audio branch reads.</summary>
    Training_Practice = Practice,
}
