namespace SocialMediaPhoneExtractor
{
    /// <summary>
    /// One search result. The scrappers keep the phone number found in Email.
    /// </summary>
    public class DataItem
    {
        public string BusinessName { get; set; }
        public string DetailsLink { get; set; }
        public string Category { get; set; }
        public string Address { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
    }
}
