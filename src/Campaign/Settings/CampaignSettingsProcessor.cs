/*
 * Prepares a campaign layout by walking the map from its starting mission. Each reward and
 * connector it reaches is stamped with the id of the mission whose region reached it. Each mission
 * it reaches is moved to the end of the Missions list, so that list ends up in visit order.
 * Visited hexes are tracked in a shared list, and ValidateResult then requires every hex visited,
 * every reward and connector assigned, and non-connector ids unique.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Campaign.Settings
{
    public class CampaignSettingsProcessor
    {
        private readonly CampaignSettings _campaign;

        /// <summary>
        /// Matched by reference, since the hex classes shown don't override Equals.
        /// </summary>
        private readonly List<CampaignHexSettings> _processedHexes = new List<CampaignHexSettings>();

        public CampaignSettingsProcessor(CampaignSettings campaign)
        {
            _campaign = campaign;
        }

        public void PrepareForServer()
        {
            // The mission with the highest row, then the lowest column, is the starting point; an
            // empty campaign cannot be walked.
            var missions = _campaign.Missions.OrderByDescending(m => m.Row).ThenBy(m => m.Column).ToList();
            if (missions.Count == 0)
            {
                throw new Exception("0 missions in campaign");
            }
            CampaignMissionSettings firstMission = missions.First();
            SetMissionId(firstMission, firstMission.Id);
            ValidateResult();
        }

        private void SetMissionId(CampaignHexSettings hex, string missionId)
        {
            // The hex itself goes first so a mission can mark itself visited; already visited
            // hexes are then dropped, which stops the recursion from looping.
            var neighbors = new List<CampaignHexSettings> { hex };
            neighbors.AddRange(GetNeighbors(hex));
            neighbors = neighbors.Where(h => !_processedHexes.Contains(h)).ToList();
            
            foreach (var item in neighbors.OfType<CampaignMissionSettings>())
            {
                // Reaching itself, a mission becomes the id for the rewards and connectors below;
                // any other unvisited neighboring mission starts its own region with its own id.
                if (item == hex)
                {
                    missionId = hex.Id;
                    SetLastMission(missionId);
                    _processedHexes.Add(item);
                }
                else
                {
                    SetMissionId(item, item.Id);
                }
            }
            
            foreach (var item in neighbors.OfType<CampaignRewardSettings>())
            {
                // Rewards carry the current region's id on and spread it to their own neighbors.
                item.MissionId = missionId;
                _processedHexes.Add(item);
                SetMissionId(item, missionId);
            }
            
            foreach (var item in neighbors.OfType<CampaignConnectorSettings>())
            {
                // Only connectors with an end on this hex are followed. Single throws unless
                // exactly one end differs from this hex, and the far end must then hold exactly
                // one hex: more than one is reported by id and type, and none makes Single throw.
                if (item.GetConnectedHexes().Contains(hex.GetCoord()))
                {
                    var connectedHexCoord = item.GetConnectedHexes().Single(h => h != hex.GetCoord());
                    var connectedHexes = _campaign.GetHexSettings().Where(h => h.GetCoord() == connectedHexCoord).ToList();
                    if (connectedHexes.Count > 1)
                    {
                        var s = connectedHexes.Aggregate("", (s1, h) => s1 + $"'{h.Id}' ({h.GetType()}),");
                        throw new Exception($"{connectedHexes.Count} hexes at {connectedHexCoord}: {s}");
                    }
                    item.MissionId = missionId;
                    _processedHexes.Add(item);
                    SetMissionId(connectedHexes.Single(), missionId);
                }
            }
        }

        private void SetLastMission(string missionId)
        {
            var missions = _campaign.Missions;
            var mission = missions.Single(m => m.Id == missionId);
            // A copy is reordered and assigned back, so the list PrepareForServer sorted stays as
            // it was; Single throws if the id is absent or shared.
            missions = new List<CampaignMissionSettings>(missions);
            missions.Remove(mission);
            missions.Add(mission);
            _campaign.Missions = missions;
        }

        private IEnumerable<CampaignHexSettings> GetNeighbors(CampaignHexSettings hexSettings)
        {
            HexCoord baseCoord = hexSettings.GetCoord();
            var neighbors = new List<HexCoord>();
            for (int i = 0; i < 6; i++)
            {
                neighbors.Add(baseCoord.Neighbor(i));
            }
            return _campaign.GetHexSettings().Where(hex => neighbors.Contains(hex.GetCoord()));
        }

        private void ValidateResult()
        {
            HashSet<string> ids = new HashSet<string>();
            foreach (CampaignHexSettings hex in _campaign.GetHexSettings())
            {
                if (!_processedHexes.Contains(hex))
                {
                    throw new Exception($"hex '{hex.Id}' {hex.GetCoord()} isn't processed");
                }
                
                if (hex is CampaignConnectorSettings campaignConnectorSettings && 
                    string.IsNullOrEmpty(campaignConnectorSettings.MissionId))
                {
                    throw new Exception($"mission not set for connector '{hex.Id}' {hex.GetCoord()}");
                }
                
                if (hex is CampaignRewardSettings campaignRewardSettings && 
                    string.IsNullOrEmpty(campaignRewardSettings.MissionId))
                {
                    throw new Exception($"mission not set for reward '{hex.Id}' {hex.GetCoord()}");
                }

                // Connectors may share ids, but each id is still recorded, so a later mission or
                // reward that reuses a connector's id throws too.
                if (ids.Contains(hex.Id) && !(hex is CampaignConnectorSettings))
                {
                    throw new Exception("several hexes with same id '" + hex.Id + "'");
                }

                ids.Add(hex.Id);
            }
        }
    }
}
