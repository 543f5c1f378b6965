/*
 * Declares a credits menu screen that adds nothing to MenuScreen.
 */
namespace UI
{
    public class CreditsScreen : MenuScreen
    {
    }
}
