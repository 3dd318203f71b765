namespace ELVIREN.RepairShopPortal.Application.Constants
{
    #region Constants

    /// <summary>
    /// Defines status values for order scrap operations.
    /// </summary>
    public class RspScrapStatus
    {
        /// <summary>
        /// Indicates a successful operation.
        /// </summary>
        public const string Success = "Success";

        /// <summary>
        /// Indicates a failed operation.
        /// </summary>
        public const string Fail = "Fail";

        /// <summary>
        /// Unlike Success and Fail, this value is lowercase, so any comparison against stored
        /// status text must match this exact casing.
        /// </summary>
        public const string Pending = "pending";
    }

    public static class SystemData
    {
        public const string MacId = ""; 

        public const string Ip = ""; 
    }

    #endregion
}
