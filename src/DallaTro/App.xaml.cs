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

        /// <summary>
        /// Writes the pre-boot authentication and single sign-on choices to the sensors, only where
        /// they differ from the states read at start.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (PreBoootManager.isPbaCheck != (UtilityWrapper.isPbaSet || UtilityWrapper.isRaptPbaSet))
            {
                uint pbaState = PreBoootManager.isPbaCheck ? UtilityWrapper.SYNA_COMMON_PROPERTY_STATE_ON : UtilityWrapper.SYNA_COMMON_PROPERTY_STATE_OFF;
                if (UtilityWrapper.g_mUnitId > 0)
                {
                    UtilityWrapper.SetPBAState(pbaState);
                }
                if (UtilityWrapper.g_rUnitId > 0)
                {
                    UtilityWrapper.SetPBAStateRaptor(pbaState);
                }
            }

            if (PreBoootManager.isPbaCheck && UtilityWrapper.g_mUnitId > 0 && PreBoootManager.isSsoCheck != UtilityWrapper.isSsoSet)
            {
                UtilityWrapper.SetSSOState(PreBoootManager.isSsoCheck ? UtilityWrapper.SYNA_COMMON_PROPERTY_STATE_ON : UtilityWrapper.SYNA_COMMON_PROPERTY_STATE_OFF);
            }
        }
    }
}
