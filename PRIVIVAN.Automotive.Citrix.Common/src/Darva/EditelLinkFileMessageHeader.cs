/*
 * Holds the identifying fields of a message header (sender, recipient, mission and related
 * numbers). It offers an empty constructor for property-by-property filling and a positional one.
 */
namespace PRIVIVAN.Automotive.Citrix.Common.Darva
{
    public class EditelLinkFileMessageHeader
    {
        public string MessageId { get; set; }
        public string Sender { get; set; }
        public string Recipient { get; set; }
        public string SinisterNumber { get; set; }
        public string MissionNumber { get; set; }
        public string InsuranceGtaCode { get; set; }

        public EditelLinkFileMessageHeader()
        {

        }

        /// <summary>
        /// Arguments map in order, and sinister is stored into SinisterNumber.
        /// </summary>
        public EditelLinkFileMessageHeader ( string messageId, string sender, string recipient, string sinister, string missionNumber, string insuranceGtaCode ) 
        {
            MessageId = messageId;
            Sender = sender;
            Recipient = recipient;
            SinisterNumber = sinister;
            MissionNumber = missionNumber;
            InsuranceGtaCode = insuranceGtaCode;

        }
    }
}
