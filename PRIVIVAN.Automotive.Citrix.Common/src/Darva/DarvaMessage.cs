namespace PRIVIVAN.Automotive.Citrix.Common.Darva
{
    /// <summary>
    /// A received message known by its hash (DarvaEditelWrapper.HashMessage), and whether it was integrated.
    /// </summary>
    public class DarvaMessage
    {
        public bool IsIntegrated { get; set; }
        public string HashedContent { get; set; }
    }
}
