using Prism.Mvvm;

namespace ChatPointX.Models
{
    /// <summary>
    /// A company account saved in Settings.AccountDirectory; Key is its "CODE|login" key.
    /// Signed in while it holds a token.
    /// </summary>
    public class Account : BindableBase
    {
        public string Key { get; set; }
        public string CompanyCode { get; set; }
        public string CompanyName { get; set; }
        public string LoginName { get; set; }
        public string UserName { get; set; }
        public string UserImageSource { get; set; }
        public bool IsSignedIn { get; set; }
        public bool IsCurrent { get; set; }

        private long _unreadNum;
        /// <summary>Messages not read yet across the account's recent conversations (side menu).</summary>
        public long UnreadNum { get => _unreadNum; set => SetProperty(ref _unreadNum, value); }
    }
}
