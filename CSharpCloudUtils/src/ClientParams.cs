/*
 * Holds the client user name and secret, loaded from external preferences when constructed, with a
 * missing preference turned into an empty string.
 */
using CSharpUtils;

namespace CSharpCloudUtils
{
    public class ClientParams
    {
        public string UserName = "";
        public string Secret = "";
        public ClientParams()
        {
            InitializeValues();
        }


        public void InitializeValues()
        {

            UserName = ExternalPreferences.LoadPreference(ExternalPreferences.ExternalPreference.clientID_str);
            Secret = ExternalPreferences.LoadPreference(ExternalPreferences.ExternalPreference.clientSec_str);

            // Null checks keep later credential use from receiving null.
            if (UserName == null) UserName = "";
            if (Secret == null) Secret = "";
        }
    }
}
