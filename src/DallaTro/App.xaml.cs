using System.Windows;
using PrebootManager;

namespace DallaTro
{
    public partial class App : Application
    {
        /// <summary>
        /// Shows the window only in the first copy of the tool; SingleInstance.Run has already asked
        /// a second copy to shut down.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (SingleInstance.Run())
            {
                new MainWindow().Show();
            }
        }

    }
}
