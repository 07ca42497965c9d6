using System;

namespace EvdaFen.CustomerService
{
    /// <summary>
    /// What a customer-service mail is made of: the addresses, the greeting, the title suffix and the
    /// body, and whether the debug block is appended.
    /// </summary>
    [Serializable]
    public class EmailInfo
    {
        public string Email;
        public string IssueEmail;
        public string ExtraTitle;
        public string DearPerson;
        public string SendContent;
        public bool WithDebugInfo;
    }
}
