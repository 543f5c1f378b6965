// Stand-in for the input-mapping plug-in's ReInput (Rewired): player 0 and the keyboard, a joystick and a mouse.
namespace Rewired
{
    /// <summary>
    /// Entry point of the input system: the players and the attached controllers.
    /// </summary>
    public static class ReInput
    {
        public static PlayerHelper players { get; } = new PlayerHelper();

        public static ControllerHelper controllers { get; } = new ControllerHelper();

        public class PlayerHelper
        {
            private readonly Player _player = new Player();

            /// <summary>
            /// The stand-in has one player, id 0; any other id gives null.
            /// </summary>
            public Player GetPlayer(int playerId)
            {
                return playerId == 0 ? _player : null;
            }
        }

        public class ControllerHelper
        {
            private readonly Controller _joystick = new Controller(ControllerType.Joystick);
            private readonly Controller _mouse = new Controller(ControllerType.Mouse);
            private Controller _lastActive;

            public Keyboard Keyboard { get; } = new Keyboard();

            public Controller GetLastActiveController()
            {
                return _lastActive ?? Keyboard;
            }

            /// <summary>
            /// The stand-in has one joystick attached, id 0.
            /// </summary>
            public Controller GetJoystick(int joystickId)
            {
                return joystickId == 0 ? _joystick : null;
            }

            /// <summary>
            /// Stand-in for the player program: which controller the player last used (keyboard by default).
            /// </summary>
            public void SetLastActiveController(ControllerType type)
            {
                _lastActive = type == ControllerType.Joystick ? _joystick : type == ControllerType.Mouse ? _mouse : Keyboard;
            }
        }
    }
}
