/*
 * Keeps an in-memory record of the latest live match for each tournament id: the track id, the
 * track version and the match end time. Remember writes or replaces a record. The readers answer
 * from it, so an id never passed to Remember reads as having no track, no record and no ended
 * match.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Remembers, per tournament, the track and match end of the last known
/// live match.
/// </summary>
public static class TournamentLiveMatchCache
{
    private struct Entry
    {
        public string TrackId;
        public string TrackVersion;
        public DateTime MatchEndUtc;
    }

    /// <summary>
    /// Static, so records last for the whole app session and are shared by every caller; nothing
    /// here removes an entry.
    /// </summary>
    private static readonly Dictionary<string, Entry> lastKnownLiveMatch =
        new Dictionary<string, Entry>();

    public static void Remember(string tournamentId, string trackId,
                                string trackVersion, DateTime matchEndUtc)
    {
        // Empty ids and an unset end time (DateTime.MinValue) are dropped, so every stored entry
        // has a real end time; a later call for the same id replaces the earlier entry.
        if (string.IsNullOrEmpty(tournamentId) || matchEndUtc == DateTime.MinValue)
            return;
        lastKnownLiveMatch[tournamentId] = new Entry
        {
            TrackId = trackId,
            TrackVersion = trackVersion,
            MatchEndUtc = matchEndUtc
        };
    }

    public static bool TryGetTrack(string tournamentId,
                                   out string trackId, out string trackVersion)
    {
        if (!string.IsNullOrEmpty(tournamentId) &&
            lastKnownLiveMatch.TryGetValue(tournamentId, out var e))
        {
            trackId = e.TrackId;
            trackVersion = e.TrackVersion;
            return true;
        }
        trackId = null;
        trackVersion = null;
        return false;
    }

    /// <summary>
    /// The comparison is strict: at nowUtc equal to MatchEndUtc this is still false, and an unknown
    /// id also gives false.
    /// </summary>
    public static bool HasKnownMatchEnded(string tournamentId, DateTime nowUtc)
        => !string.IsNullOrEmpty(tournamentId) &&
           lastKnownLiveMatch.TryGetValue(tournamentId, out var e) &&
           nowUtc > e.MatchEndUtc;

    // True once this tournament has a remembered live match.
    public static bool HasAnyRecord(string tournamentId)
        => !string.IsNullOrEmpty(tournamentId) &&
           lastKnownLiveMatch.ContainsKey(tournamentId);
}
