namespace IxtaVel.Messages
{
    /// <summary>Sent through MVVM Light's Messenger on the UI thread when a response carries code 109, so products can stop their requests.</summary>
    public class SessionExpiredMessage
    {
        public SessionExpiredMessage(int iResponseCode)
        {
            ResponseCode = iResponseCode;
        }

        public int ResponseCode { get; private set; }
    }
}
