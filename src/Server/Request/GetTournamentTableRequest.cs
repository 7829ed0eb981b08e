/*
 * Fetches the tournament table, sets the tournament end time on the tournament service and then
 * hands it the table itself; errors are ignored.
 */
using Serializer;
using Server.Response;
using Tournament;
using Zenject;

namespace Server.Request
{
    public class GetTournamentTableRequest : BaseRequest
    {
        [Inject] private TournamentService _tournamentService;
        public override string UrlExtension
        {
            get { return "GetTournamentTable"; }
        }

        public override void OnComplete(string result)
        {
            var response = CustomSerializer.Deserialize<GetTournamentTableResponse>(result);
            _tournamentService.TournamentEndTime = response.TournamentEndTime;
            _tournamentService.SetTournamentTable(response.TournamentTable);
        }

        public override void OnError(string error)
        {
        }
    }
}
