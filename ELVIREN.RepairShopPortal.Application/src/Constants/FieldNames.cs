namespace ELVIREN.RepairShopPortal.Application.Constants
{
    #region Fields

    /// <summary>
    /// Defines commonly used field names for member and vehicle data.
    /// </summary>
    public static class FieldNames
    {
        /// <summary>
        /// Constant for First Name field.
        /// </summary>
        public const string FirstName = "FirstName";

        /// <summary>
        /// Constant for Last Name field.
        /// </summary>
        public const string LastName = "LastName";

        /// <summary>
        /// Constant for email field.
        /// </summary>
        public const string Email = "Email";

        /// <summary>
        /// Constant for Phone field.
        /// </summary>
        public const string Phone = "Phone";

        /// <summary>
        /// Constant for Year field.
        /// </summary>
        public const string Year = "Year";

        /// <summary>
        /// Constant for Make field.
        /// </summary>
        public const string Make = "Make";

        /// <summary>
        /// Constant for Model field.
        /// </summary>
        public const string Model = "Model";
    }

    #endregion
    
}
