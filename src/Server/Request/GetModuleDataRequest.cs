/*
 * Fetches module data from the server and stores it on the player, replacing the previous module
 * data.
 */
using Data;
using Data.Modules;
using Zenject;

namespace Server.Request
{
    internal class GetModuleDataRequest : BaseRequest<ModulesData>
    {
        [Inject] private PlayerData _player;

        public override string UrlExtension
        {
            get { return "GetModuleData"; }
        }

        protected override void OnComplete(ModulesData response)
        {
            _player.ModulesData = response;
        }
    }
}
