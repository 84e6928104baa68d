/*
 * A button of the save repair dialog. It takes the place of the start menu button it was copied
 * from and runs Pressed when the game's pointer activates it.
 */
using System;

namespace ZenraVo.Runtime
{
    internal sealed class SaveRepairButton : GoPointerButton
    {
        public Action Pressed { get; set; }

        public override void OnActivate()
        {
            Pressed?.Invoke();
        }
    }
}
