using System.Windows.Forms;

namespace DalnoVia.Library
{
    /// <summary>
    /// Arrow keys sent to the open menu, so the mouse wheel moves its highlight.
    /// </summary>
    public static class Keyboard
    {
        public static void KeyUp()
        {
            SendKeys.Send("{UP}");
        }

        public static void KeyDown()
        {
            SendKeys.Send("{DOWN}");
        }
    }
}
