/*
 * Chest button whose behaviour comes entirely from AbstractChestButton, bound to the free offers
 * service.
 */
using FreeOffers;
using UI.Controls.Base;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Controls
{
    [RequireComponent(typeof(Button))]
    public class FreeOfferChestButton : AbstractChestButton<FreeOffersService>
    {
    }
}
