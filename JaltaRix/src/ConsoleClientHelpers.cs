namespace JaltaRix {

    using System;
    using Welralin.Fnd.Base;
    using JaltaRix.ApplicationAPI;
    using Welralin.Fnd.DataAccess;
    using Global = Globals;

    /// <summary>
    /// Console Client Helpers Class
    /// </summary>
    public static class ConsoleClientHelpers
    {
        /// <summary>
        /// Gets the Instance of a desktop application.
        /// </summary>
        public static IApplicationApi CreateApplicationApiFromArgs() 
        {
            // Stays null unless the first argument is exactly "ACROBAT" (case-sensitive), so
            // callers must check for null.
            IApplicationApi apiInstance = null;
            // Index 0 holds the program path, so the login type is args[1], the user id args[2]
            // and the password args[3].
            string[] args = Environment.GetCommandLineArgs();
            // Command Line
            // ************
            //  (1)  LoginType                  (Acrobat = PDF Document)
            //  (2)  User Id (Optional)         Missing if using Single-Signon          
            //  (3)  User Password (Optional)   Missing if using Single-Signon

            // Ensure command-line argument "ACROBAT" has been used.  
            if (args.Length > 1 && args[1] == "ACROBAT")
            {
                PdfApplication app = new PdfApplication();
                apiInstance = JaltaRix.Globals.Instance.CreateApplicationApi(app);
            }

            return apiInstance;
        }

        /// <summary>
        /// Logon using Credentionals From Args
        /// </summary>
        public static bool LogOnUsingCredentionalsFromArgs()
        {
            // Stays false, and no logon event is raised, unless both credentials follow "ACROBAT".
            bool pass = false;
            string[] args = Environment.GetCommandLineArgs();

            // Use user WELRALIN Credentials from command-line: 
            if (args.Length > 3 && args[1] == "ACROBAT") 
            {
                string userId = args[2];
                string userPw = args[3];
                
                if (Global.AGlobal._gConnection == null)
                {
                    Global.AGlobal._gConnection = new WelralinConnection(true, false); // Initialise Connection: None specified so use Default
                }
                if (Global.AGlobal._gConnection.SingleSignon == false)  // Have not been Interactively LoggedOn
                {
                    // Argument credentials are applied only when not yet connected. An open
                    // connection keeps its existing user.
                    if (Global.AGlobal._gConnection.Connected == false)
                    {
                        Global.AGlobal._gConnection.UserName = userId;
                        Global.AGlobal._gConnection.Password = userPw;
                        Global.AGlobal._gDbAccess = new WelralinDataAccess(Global.AGlobal._gConnection, 0);
                        if (Global.AGlobal._gDbAccess.LogOn(false))
                        {
                            pass = true;
                        }
                    }
                    else
                    {
                        // Already connected: this counts as success without calling LogOn again.
                        if (Global.AGlobal._gDbAccess == null)
                        {
                            Global.AGlobal._gDbAccess = new WelralinDataAccess(Global.AGlobal._gConnection, 0);
                        }
                        pass = true;
                    }
                }
                else // Automatically Logged on via Interactive Logon
                {
                    // Single sign-on ignores the argument credentials and always replaces any
                    // existing data access.
                    Global.AGlobal._gDbAccess = new WelralinDataAccess(Global.AGlobal._gConnection, 0);
                    if (Global.AGlobal._gDbAccess.LogOn(false))
                    {
                        pass = true;
                    }
                }

                // The connection was set above, so listeners hear both a passed and a failed
                // logon.
                if (Globals.AGlobal._gConnection != null) // Ensure logon has worked....
                {
                    Events.Instance.InvokeOnLogon(pass);
                }
            }
            return pass;
        }
    } // End Class ConsoleClientHelpers
} // End JaltaRix
