/*
 * Fetches special offers, optionally for a deeplink id, and passes the offer list to the success
 * callback. The reply is first read as a map, and when its "success" flag is false the callback is
 * not called. The offers entry is turned back into a string and deserialized a second time into
 * the typed list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Server.Request
{
    public class UpdateSpecialOffersRequest : BaseRequest
    {
        private readonly Action<List<SpecialOfferDataResponse>> _onSuccess;
        
        public UpdateSpecialOffersRequest(Action<List<SpecialOfferDataResponse>> onSuccess, string deeplinkId = null)
        {
            _onSuccess = onSuccess;
            // A null deeplink id is sent as an empty string, so the parameter is present on every
            // request.
            Parameters["deeplinkId"] = deeplinkId ?? "";
        }

        public override string UrlExtension => "UpdateSpecialOffers";

        public override void OnComplete(string result)
        {
            var json = Serializer.CustomSerializer.Deserialize<Dictionary<string, object>>(result);
            // Requires the reply to hold a "success" entry that is a boxed bool, since it is
            // indexed and cast directly.
            bool success = (bool) json["success"];
            if (!success)
            {
                return;
            }
            var offers =
                    Serializer.CustomSerializer.Deserialize<List<SpecialOfferDataResponse>>(
                        json["specialOfferDataResponses"].ToString());
            _onSuccess.Invoke(offers);
        }
        
        public override void OnError(string error) { }
    }
}
