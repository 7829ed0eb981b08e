/*
 * Server contract for opening a special-offer chest by bundle id and for sending requests. The
 * chest contents reach the caller only through the success callback.
 */
using System;
using System.Collections.Generic;
using Server.Request;
using Data.Modules;
using Data.SpecialOffer;

namespace Server
{
	public interface IServerManager
	{
		void OpenSpecialOfferChest(string bundleId, Action<IEnumerable<StarterPackData>> onSuccess);
		void Send(BaseRequest request);
	}
}
