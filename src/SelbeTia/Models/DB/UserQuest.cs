namespace SelbeTia.Models.DB
{
    /// <summary>
    /// Ad Quest 的結構, 這次程式不用使用 SQLite, 因爲沒有對應的 DeviceDataSet 和 UserQuest 相同
    /// </summary>
    public class UserQuest
    {
        /// <summary>
        /// Plain data holder not mapped to a SQLite table.
        /// </summary>
        public UserQuest()
        {
        }

        /// &nbsp; <summary>Range: &#8211;2^{-31} &#8211; (2^{31}-1)</summary>
        public int DeviceId
        {
            // Server-side device key; no range check is applied here.
            get;
            set;
        }

        /// &nbsp; <summary>Range: &#8211;2^{-31} &#8211; (2^{31}-1)</summary>
        public int SelbeTiaUserId
        {
            get;
            set;
        }

        /// &nbsp; <summary>&lt;p&gt;Collation(&amp;quot;SQL_Latin1_General_CP1_CI_AS&amp;quot;)&lt;/p&gt;</summary>
        public string QuestState
        {
            // Free-form state string, not tied to the QuestState enum.
            get;
            set;
        }

        /// &nbsp; <summary>Range: &#8211;2^{-31} &#8211; (2^{31}-1)</summary>
        public int QuestId
        {
            get;
            set;
        }

        /// &nbsp; <summary>Range: &#8211;2^{-31} &#8211; (2^{31}-1)</summary>
        public int GamePriority
        {
            get;
            set;
        }

        /// &nbsp; <summary>IsUnicode: True, &lt;p&gt;Collation(&amp;quot;SQL_Latin1_General_CP1_CI_AS&amp;quot;)&lt;/p&gt;</summary>
        public string TargetApps
        {
            // Kept as a single string, with no parsing done in this class.
            get;
            set;
        }

        /// &nbsp; <summary>IsUnicode: True, &lt;p&gt;Collation(&amp;quot;SQL_Latin1_General_CP1_CI_AS&amp;quot;)&lt;/p&gt;</summary>
        public string Title
        {
            get;
            set;
        }

        /// &nbsp; <summary>IsUnicode: True, &lt;p&gt;Collation(&amp;quot;SQL_Latin1_General_CP1_CI_AS&amp;quot;)&lt;/p&gt;</summary>
        public string Description
        {
            get;
            set;
        }

        /// &nbsp; <summary>Range: &#8211;2^{-31} &#8211; (2^{31}-1)</summary>
        public int AvatarId
        {
            get;
            set;
        }

        /// &nbsp; <summary>Range: &#8211;2^{-31} &#8211; (2^{31}-1)</summary>
        public int AnimationId
        {
            get;
            set;
        }

        /// &nbsp; <summary>Range: &#8211;2^{-31} &#8211; (2^{31}-1)</summary>
        public int ImageId
        {
            get;
            set;
        }

        /// &nbsp; <summary>IsUnicode: True, &lt;p&gt;Collation(&amp;quot;SQL_Latin1_General_CP1_CI_AS&amp;quot;)&lt;/p&gt;</summary>
        public string Reward
        {
            // Stored as raw text and passed through without interpretation.
            get;
            set;
        }
    }
}
