// Stand-in for the Rewired input plug-in, not Rewired itself: each action of a player reads the
// UnityEngine Input button or axis of the same name.
namespace Rewired
{
    public static class ReInput
    {
        public static readonly PlayerHelper players = new PlayerHelper();

        public class PlayerHelper
        {
            public Player GetPlayer(int playerId) { return new Player(); }
        }
    }

    public class Player
    {
        public bool GetButton(string actionName) { return UnityEngine.Input.GetButton(actionName); }
        public bool GetButtonUp(string actionName) { return UnityEngine.Input.GetButtonUp(actionName); }
        public float GetAxis(string actionName) { return UnityEngine.Input.GetAxis(actionName); }
    }
}

namespace Rewired.Integration.UnityUI { }

namespace Rewired.UI.ControlMapper { }
