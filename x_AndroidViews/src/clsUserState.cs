namespace x_AndroidViews
{
    /// <summary>
    /// The signed-in user's session settings, as DbManager saves them in the state row.
    /// </summary>
    public class clsUserState
    {
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string Host { get; set; } = string.Empty;
        public string Organization { get; set; } = string.Empty;
        public string Language { get; set; } = string.Empty;
        public bool ShouldAutoLogin { get; set; }
        public bool IsInitialized { get; set; }
        public string SelectedFleet { get; set; } = string.Empty;

        #region constructors
        public clsUserState()
        {
        }

        public clsUserState(string username,
            string password,
            string host,
            string organization,
            string language,
            bool shouldAutoLogin,
            bool isInitialized,
            string selectedFleet)
        {
            Username = username;
            Password = password;
            Host = host;
            Organization = organization;
            Language = language;
            ShouldAutoLogin = shouldAutoLogin;
            IsInitialized = isInitialized;
            SelectedFleet = selectedFleet;
        }
        #endregion

        /// <summary>
        /// Whether the state can log in: both the username and the password are set.
        /// </summary>
        public bool ValidateState()
        {
            return !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password);
        }
    }
}
