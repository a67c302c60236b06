namespace ChatPointX.Helpers
{
    /// <summary>
    /// Preference keys of a build that talks to one fixed ValnoDor host with a common API key.
    /// </summary>
    public static class Constants
    {
        public const string DPAPI_HOST = "DPAPI_HOST";
        public const string DPAPI_AUTHENTICATIONTOKEN = "DPAPI_AUTHENTICATIONTOKEN";
        public const string SERVER_USER_KEY = "SERVER_USER_KEY";
    }
}
