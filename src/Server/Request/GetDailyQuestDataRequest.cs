/*
 * Fetches the player's daily quest data and passes the whole response to the daily quest service
 * to update from.
 */
using DailyQuests;
using Server.Response;
using Zenject;

namespace Server.Request
{
    public class GetDailyQuestDataRequest : BaseRequest<GetDailyQuestDataResponse>
    {
        [Inject] private DailyQuestService _dailyQuestService;
        public override string UrlExtension
        {
            get { return "GetDailyQuestData"; }
        }

        protected override void OnComplete(GetDailyQuestDataResponse response)
        {
            _dailyQuestService.UpdateData(response);
        }
    }
}
