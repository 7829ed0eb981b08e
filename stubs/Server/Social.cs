// Stand-in for the game server (not available here): leaderboard, friends, friend rewards and tournament tables from the stored players.
using System;
using System.Collections.Generic;
using System.Linq;
using Data;

namespace GameServer
{
    public partial class GameServer
    {
        private const int LeaderboardSize = 100;

        private void AddSocialRoutes()
        {
            Route("GetLeaderboard", c => Json(Ranked(_state.Players).Take(LeaderboardSize)
                .Select((p, i) => new LeaderBoardItem { rank = i + 1, rating = p.Rating, name = Name(p) }).ToList()));
            Route("GetFriendData", GetFriends);
            Route("CollectRewardsForFriends", CollectForFriends);
            Route("GetTournamentTable", Tournament);
        }

        // The social user a token belongs to (the real server asks the network): the stand-ins' tokens end with ".<user id>".
        private static string SocialUser(string token) => token.Substring(token.LastIndexOf('.') + 1);

        private static IEnumerable<PlayerState> Ranked(IEnumerable<PlayerState> players) =>
            players.OrderByDescending(p => p.Rating).ThenBy(p => long.Parse(p.Id));

        // As the login gives it: the client finds its own row by its nickname, "" before it has one.
        private static string Name(PlayerState p) => p.Nickname ?? "";

        // Friends are stored players linked with one of the social ids the client sends.
        private string GetFriends(Call c)
        {
            var ids = Serializer.CustomSerializer.Deserialize<List<string>>(c["friendJson"] ?? "[]") ?? new List<string>();
            var type = c["loginType"] == "vkontakte" ? "Vkontakte:" : "Facebook:";
            var links = new HashSet<string>(ids.Select(id => type + id));
            return Json(Others(c.Player).Where(p => p.Links.Any(links.Contains)).Select(p => new FriendData(Name(p), p.Rating)).ToList());
        }

        private string CollectForFriends(Call c)
        {
            var p = c.Player;
            var friends = Math.Max(0, c.Int("friends"));
            if (friends > 0 && c.Now >= p.TimeOfNextRewardForFriends && p.Level >= Rules.C.ClaimAvailableLevel)
            {
                p.Hard += friends * Rules.C.ClaimHardPerFriend;
                p.TimeOfNextRewardForFriends = c.Now + Rules.C.ClaimInterval;
            }
            return Json(new { c = Currency(p), t = p.TimeOfNextRewardForFriends });
        }

        // One table per league (by rating), ranked by chips; the tournament ends each Monday.
        private string Tournament(Call c)
        {
            var leagues = Rules.C.LeagueConfig?.Leagues ?? new List<Leagues.LeagueSettings>();
            var tables = leagues.Select((league, i) =>
            {
                var upper = i + 1 < leagues.Count ? leagues[i + 1].MinRating : int.MaxValue;
                var top = _state.Players.Where(p => p.Rating >= league.MinRating && p.Rating < upper)
                    .OrderByDescending(p => p.Chips).Take(LeaderboardSize)
                    .Select((p, rank) => new { r = rank + 1, n = Name(p), c = p.Chips }).ToList();
                return new { l = league.Id, ct = top, pt = new List<object>() };
            }).ToList();
            return Json(new { et = Rules.NextWeek(c.Now), tt = tables });
        }
    }
}
