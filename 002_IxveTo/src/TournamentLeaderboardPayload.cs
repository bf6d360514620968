/*
 * Plain serializable data holding a start index, a length, a type string and a tournament id.
 */
using System;

[Serializable]
public class TournamentLeaderboardPayload
{
    public int start_index;
    public int length;
    public string type;
    public string tournament_id;
}
