/*
 * Declares one control ID, for a label, and binds no controls.
 */
using GSystem;

namespace Game
{
    class PlayerItemCell
    {
        public enum Id
        {
            PlayerLabel = 210
        };
    }
}
