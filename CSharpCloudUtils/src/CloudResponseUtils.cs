/*
 * Decides whether a cloud operation result counts as success. Success needs a non-null result that
 * has an HTTP response, an OK result code and a 2xx status; otherwise a message box can explain
 * the failure.
 */
using Cloud_API_ManagedWrapper;
using System;
using System.Linq;
using System.Windows.Forms;

namespace CSharpCloudUtils
{
    public class CloudResponseUtils
    {

        public static bool CheckResponse(COpResultManaged in_response, bool showMessage = true)
        {
            // A null result fails without a message, even when showMessage is true.
            if (in_response == null) return false;

            if (in_response.HasHTTPResponse() == false)
            {
                if(showMessage) MessageBox.Show("Response is NULL");
                return false;
            }

            // Integer division keeps only the status class: 204/100 = 2 passes, while 404/100 = 4
            // fails.
            if (in_response.GetCode() != ResultCodeManaged.OK || in_response.GetHTTPStatusCode() / 100 != 2)
            {
                if (showMessage)
                {
                    string message = in_response.GetMessage();
                    // Math.Min keeps Substring in range, so short messages stay whole and long
                    // ones are cut to 100 characters.
                    if (message != null) message = message.Substring(0, Math.Min(message.Length, 100));
                    else message = "";
                    string txt = "http response code: " + in_response.GetHTTPStatusCode() + Environment.NewLine;

                    // The response content goes in as the second argument, which MessageBox.Show
                    // uses as the caption.
                    MessageBox.Show(txt + "http response message: " + message , in_response.GetHTTPResponseContent());
                }
                return false;

            }
            return true;
            
        }
    }
}
