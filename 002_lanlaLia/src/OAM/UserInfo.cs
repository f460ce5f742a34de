/*
 * Holds a user's profile, including the nested Organization and the role strings, in a
 * data-plus-version wrapper. The creation and update timestamps are typed DateTime, while
 * guardianExpireDatetime stays a string. LoadOther lets an existing UserInfo instance take over
 * another's contents in place.
 */
using System;

namespace lanlaLia.OAM
{
    public class UserData
    {
        public string id { get; set; }
        public string accountId { get; set; }
        public Organization organization { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string language { get; set; }
        public string timezone { get; set; }
        public string platform { get; set; }
        public string oamRole { get; set; }
        public string omsRole { get; set; }
        public string ossRole { get; set; }
        public string sso { get; set; }
        public DateTime createdDatetime { get; set; }
        public DateTime updatedDatetime { get; set; }
        public string guardianExpireDatetime { get; set; }
        public int type { get; set; }
        public int status { get; set; }
    }

    public class UserInfo
    {
        public UserData data { get; set; }
        public string version { get; set; }

        /// <summary>
        /// Copies the two references, not their contents, so both objects then share one UserData
        /// instance. A null argument throws NullReferenceException.
        /// </summary>
        public void LoadOther(UserInfo other)
        {
            data = other.data;
            version = other.version;
        }
    }
}
