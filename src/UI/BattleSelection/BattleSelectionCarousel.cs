/*
 * Turns each carousel selection change into a ModeChanged event carrying the selected item's type,
 * or None when nothing is selected.
 */
using System;
using UI.Controls;

namespace UI.BattleSelection
{
    public class BattleSelectionCarousel : CarouselView<BattleSelectionItem>
    {
        public event Action<BattleSelectionType> ModeChanged;
        
        protected override void OnSelectionChanged(BattleSelectionItem newValue)
        {
            var modeValue = BattleSelectionType.None;

            if (newValue != null)
            {
                modeValue = newValue.Type;
            }

            ModeChanged?.Invoke(modeValue);
        }
    }
}
