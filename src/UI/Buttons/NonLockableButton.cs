/*
 * An enhanced button that never reports itself locked and skips the base register and deregister
 * steps.
 */
using UI.Buttons;

namespace UI.Buttons
{
    public class NonLockableButton : EnhancedButton
    {
        protected override bool IsLocked => false;

        protected override void Register()
        {
        }

        protected override void Deregister()
        {
        }
    }
}
