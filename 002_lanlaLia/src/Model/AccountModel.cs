/*
 * Holds one account's login data for JSON storage with Newtonsoft. Properties marked JsonIgnore
 * are never written or read back: the plain password, its hash, and the OAM identity, role and
 * license fields. Only Username, PasswordEncrypt, PasswordHint, CreateTime and LastLoginTime
 * persist. ToString picks its format from IsOAMAccount.
 */
using Newtonsoft.Json;
using lanlaLia.OAM;
using System;

namespace lanlaLia.Model
{
    public class AccountModel
    {
        public string Username { get; set; }

        /// <summary>
        /// Password出現在Memory 中的時間，越短越好，我們轉成hash儲存在AccountModel
        /// </summary>
        [JsonIgnore]
        public string Password { get; set; }
        /// <summary>
        /// Password的HashString，OAM使用Sha256
        /// </summary>
        [JsonIgnore]
        public string PasswordHashString { get; set; }
        /// <summary>
        /// Password的Base64 string
        /// </summary>
        public string PasswordEncrypt { get; set; }
        public string PasswordHint { get; set; }
        /// <summary>
        /// 建立時間
        /// </summary>
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 上一次登入的時間
        /// </summary>
        public DateTime LastLoginTime { get; set; }


        [JsonIgnore]
        public bool IsOAMAccount { get; set; }
        [JsonIgnore]
        public string AccountID { get; set; }
        [JsonIgnore]
        public string AccountEmail { get; set; }
        [JsonIgnore]
        public OMSCUserRoles UserRoleType { get; set; }
        [JsonIgnore]
        public LicenseData OAMLicenseData { get; set; }

        /// <summary>
        /// Only the four strings that callers compare or display are set to empty.
        /// PasswordHashString, AccountID and AccountEmail stay null until assigned.
        /// </summary>
        public AccountModel()
        {
            Username = "";
            Password = "";
            PasswordEncrypt = "";
            PasswordHint = "";
        }

        /// <summary>
        /// MemberwiseClone is a shallow copy. Every property value is copied as it stands, so an
        /// object referenced by the original is shared with the clone.
        /// </summary>
        public AccountModel Clone()
        {
            return MemberwiseClone() as AccountModel;
        }

        public override string ToString()
        {
            string str = $"{Username}, {CreateTime}";
            // An OAM account is shown by email, role, ID and last login time instead of username
            // and creation time.
            if (IsOAMAccount)
            {
                str = $"{AccountEmail}, {UserRoleType.ToString()}, ID:{AccountID}, Login Time:{LastLoginTime}";
            }
            return str;
        }
    }
}
