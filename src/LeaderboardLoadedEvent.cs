/*
 * Event carrying a leaderboard list; the field stays null until assigned.
 */
using System.Collections.Generic;
using Data;

public class LeaderboardLoadedEvent : EventManager.IEvent
{
    public List<LeaderBoardItem> Leaderboard;
}
