using System.Windows.Forms;

namespace PrideTix
{
    // The .NET SDK generates this class only for .NET 6+ Windows targets; net48 needs its own.
    static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
