/*
 * Sends the user to the session-expired page, filled with contact details from
 * LogoutTextBoxObject. ValidateSession does this only for a matching response code, while
 * ExpireSession does it unconditionally.
 */
using System.Windows.Controls;

namespace IxtaVel
{
    public class SessionManager
    {
        /// <summary>
        /// Only response code 109 counts as an expired session; any other code leaves the current
        /// page in place.
        /// </summary>
        public static void ValidateSession(WebGenericResponse objResponse)
        {
            // objResponse must not be null, because its ResponseCode is read directly.
            if (objResponse.ResponseCode == 109)
                UINavigator.Navigate(new SessionExpire { FeedbackPhone = IxtaVel.Common.LogoutTextBoxObject.ContactNumber, FeedbackEmail = IxtaVel.Common.LogoutTextBoxObject.FeedbackEmail, WebSite = IxtaVel.Common.LogoutTextBoxObject.Website, ProductName = IxtaVel.Common.LogoutTextBoxObject.ProductName });
        }

        /// <summary>
        /// Builds the same SessionExpire page as ValidateSession but checks no response first.
        /// </summary>
        public static void ExpireSession()
        {
            UINavigator.Navigate(new SessionExpire { FeedbackPhone = IxtaVel.Common.LogoutTextBoxObject.ContactNumber, FeedbackEmail = IxtaVel.Common.LogoutTextBoxObject.FeedbackEmail, WebSite = IxtaVel.Common.LogoutTextBoxObject.Website, ProductName = IxtaVel.Common.LogoutTextBoxObject.ProductName });
        }
    }
}
