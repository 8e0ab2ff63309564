using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;

namespace BrimeTro
{
    /// <summary>
    /// This class implements the IAddInModule and IAddInEntryPoint interfaces.
    /// </summary>
    public class MyAddIn : IAddInModule, IAddInEntryPoint
    {
        #region MyAddIn Members
        /// <summary>
        /// Holds the page session created on the latest Launch; static, so all instances of this
        /// add-in share it and each Launch replaces it.
        /// </summary>
        private static HistoryOrientedPageSession s_session = null;
        #endregion MyAddIn Members
        #region IAddInModule Members

        /// <summary>
        /// This function is called once all the possible addin instances have been
        /// created.  System initialization should be done here.
        /// </summary>
        public void Initialize(System.Collections.Generic.Dictionary<string, object> appInfo, System.Collections.Generic.Dictionary<string, object> entryPointInfo)
        {
        }

        /// <summary>
        /// This function us called before application tear down.  The UI will no longer be
        /// displayed, and the application will quit at some point after this is called.
        /// If there is cleanup that the application *MUST* do see this.  If this does not return
        /// quickly, the application may just blow away the addin at some point.
        /// </summary>
        public void Uninitialize()
        {
        }

        #endregion IAddInModule Members

        #region IAddInEntryPoint Members

        /// <summary>
        /// This function is the main point of entry that will be called by the MCE application.
        /// It must return quickly after initialization or it will be killed to free up the UI.
        /// </summary>
        public void Launch(AddInHost host)
        {
            // Initialize UI page / session
            if ((host != null) && (host.ApplicationContext != null))
            {
                // Only set when the host gives an application context; the session below is
                // created either way.
                host.ApplicationContext.SingleInstance = true;
            }
            // A new session on every Launch, so pages from an earlier launch are not kept.
            s_session = new HistoryOrientedPageSession();

            //input を作ってアプリケーションへ渡す。
            SettingApplication setting = new SettingApplication(s_session,host);
            // Launch must return quickly, so this call is expected to start the settings client
            // and return rather than block.
            setting.StartSettingClient();
        }

        #endregion IAddInEntryPoint Members
    }
}
