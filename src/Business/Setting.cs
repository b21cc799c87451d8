/*
 * Replaces a null Config passed by ref with a new one and keeps an existing one.
 */
using DalnoVia.Library;

namespace DalnoVia.Business
{
    public class Setting
    {
        public static void LoadConfig(ref Config config)
        {
            if (config == null)
            {
                config = new Config();
            }
        }
    }
}
