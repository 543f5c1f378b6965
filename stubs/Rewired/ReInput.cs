// Stand-in for the input-mapping plug-in's ReInput (Rewired): player 0, the keyboard and a joystick.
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

            public Keyboard Keyboard { get; } = new Keyboard();

            /// <summary>
            /// The stand-in's player uses the keyboard: it is always the last active controller.
            /// </summary>
            public Controller GetLastActiveController()
            {
                return Keyboard;
            }

            /// <summary>
            /// The stand-in has one joystick attached, id 0.
            /// </summary>
            public Controller GetJoystick(int joystickId)
            {
                return joystickId == 0 ? _joystick : null;
            }
        }
    }
}
