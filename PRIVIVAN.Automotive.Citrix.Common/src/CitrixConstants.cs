namespace PRIVIVAN.Automotive.Citrix.Common
{
    public static class CitrixConstants
    {
        // The virtual channel's name, which the client and server sides open (at most 7 characters).
        public const string CitrixChannelName = "PRVAUTO";
    }
}
