namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Named values shared by the web services.
    /// </summary>
    public static class talrarelEnums
    {
        /// <summary>
        /// Web API method names (sent as the MethodName header by talrarelWebAPIService).
        /// </summary>
        public static class talrarelWebMethods
        {
            /// <summary>Country lookup.</summary>
            public const string GetCountryLookup = "GetCountryLookup";

            /// <summary>State lookup.</summary>
            public const string GetStateLookup = "GetStateLookup";
        }
    }
}
