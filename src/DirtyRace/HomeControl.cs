/*
 * An IControl whose constructor discards the player input and whose methods do nothing.
 */
namespace JALVIVIK.DirtyRace
{
    public class HomeControl : IControl
    {
        public HomeControl(Rewired.Player playerInput)
        {

        }

        public void SetProfile(string name)
        {

        }

        public void ProcessInput()
        {

        }
    }
}
