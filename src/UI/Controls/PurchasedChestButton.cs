using Purchases;
using UI.Controls.Base;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Controls
{
    [RequireComponent(typeof(Button))]
    public class PurchasedChestButton : AbstractChestButton<PurchasesService>
    {
    }
}
