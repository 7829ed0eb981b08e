/*
 * Downloads the compressed game config with a retry count of 3, records its hash with the server
 * manager and in PlayerPrefs, applies either the downloaded file with its sales or a bundled local
 * config, then continues login and runs the callback.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Data;
using Serializer;
using Server.Response;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

namespace Server.Request
{
    public class GetConfigRequest : BaseRequest
    {
        [Inject] private ServerManager _serverManager;
        private readonly Action _onComplete;

        public override string UrlExtension { get { return "GetConfig"; } }
        protected override int Retries { get { return 3; } }
        public override bool CompressResponse { get { return true; } }

        public GetConfigRequest(Action onComplete)
        {
            _onComplete = onComplete;
        }
        
        public override void OnComplete(string result)
        {
            var response = CustomSerializer.Deserialize<GetConfigResponse>(result);
           
            _serverManager.SetConfigHash(response.Hash);
            PlayerPrefs.SetString("configHash", response.Hash);
            if (_serverManager.UseLocalConfig)
            { 
                // In local-config mode the downloaded file and sales are ignored and a bundled
                // text asset is applied with no sales; the hash above is still stored.
                ConfigLoader.ApplyConfig(Resources.Load<TextAsset>("newModuleConfig-2-0").text, null);
            }
            else
            {
                ConfigLoader.ApplyConfig(response.File, response.Sales);
            }
			
            // Login continues only once the config has been applied; the callback runs after that
            // and must not be null.
            _serverManager.ContinueLogin();
            _onComplete.Invoke();
        }
        
        public override void AddParameters(System.Collections.Generic.IDictionary<string, string> input)
        {
            base.AddParameters(input);
            // Written after the base call, so this fixed value wins over any configHash the base
            // call may have set.
            Parameters["configHash"] = "empty";
        }

        public override void OnError(string error)
        {
        }
    }
}
