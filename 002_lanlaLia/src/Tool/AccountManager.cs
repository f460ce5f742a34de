/*
 * Keeps the account state for the whole application in one lazily created instance. That state is
 * the locally stored accounts, which are read from and written to a hidden JSON file in the
 * current directory, plus the signed-in account and whether it came from OAM or from the no-OAM
 * local mode. LoadAccountList must run first, because the local logins, the checks and
 * Save(account) all work on the list it fills. On disk a password exists only as an MD5 string
 * wrapped by DataProtectionHelper's encryption. OAM and local-mode logins set CurrentAccount
 * without adding it to the stored list.
 */
using Flurl.Http;
using Newtonsoft.Json;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.OAM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace lanlaLia.Tool
{
    public class AccountManager
    {
        /// <summary>
        /// Relative path, so LoadAccountList and Save both resolve it against the process's current
        /// working directory.
        /// </summary>
        public const string DefaultFileName = "AccountData.json";
        /// <summary>
        /// Serves as the Username and AccountID of the local-mode account and as its work folder
        /// name.
        /// </summary>
        private const string LocalModeAccountName = "LocalMode";

        #region Singleton Setup

        /// <summary>
        /// Lazy&lt;T&gt; creates its value in a thread-safe way by default, so concurrent first
        /// calls to Instance still share one object.
        /// </summary>
        private static Lazy<AccountManager> _lazy = new Lazy<AccountManager>(() => new AccountManager());
        /// <summary>
        /// Shared OAM controller, created on first use; AccountFolderName reads the signed-in
        /// user's accountId from it.
        /// </summary>
        private static Lazy<OAMCtrl> _lazyOAMCtrl = new Lazy<OAMCtrl>(() => new OAMCtrl());
        #endregion

        #region Publish Property
        /// <summary>
        /// Description:單一實體管理元件
        /// </summary>
        public static AccountManager Instance { get => _lazy.Value; }
        /// <summary>
        /// Descrption:OAM物件管理
        /// </summary>
        public static OAMCtrl OAMControl { get => _lazyOAMCtrl.Value; }
        #endregion

        /// <summary>
        /// In-memory copy of the stored accounts: LoadAccountList replaces it wholesale,
        /// Save(account) edits it and Save() writes it out.
        /// </summary>
        private List<AccountModel> _accountList;
        private string _lastPasswordHint;

        /// <summary>
        /// Description:AccountManager建構函式
        /// </summary>
        public AccountManager()
        {
            _accountList = new List<AccountModel>();
            _lastPasswordHint = "";
            IsLoginOAM = false;
        }

        #region Publish Property

        /// <summary>
        /// Description:紀錄登入帳號訊息
        /// </summary>
        public AccountModel CurrentAccount { get; set; }
        /// <summary>
        /// Description:紀錄目前有多少帳號
        /// </summary>
        public int AccountCount { get => _accountList.Count; }
        
        /// <summary>
        /// Description:紀錄上一次密碼提示訊息
        /// </summary>
        public string LastPasswordHint {
            get => _lastPasswordHint;
            private set {
                _lastPasswordHint = value;            
            }
        }
        /// <summary>
        /// Description:是否被OAM認證(決定是否要登出)
        /// </summary>
        public bool IsLoginOAM { get; set; } = false;
        /// <summary>
        /// Description:是否以無 OAM 模式登入(同意免責聲明後提供的本機模式, OMSH/OMSC 不可用)
        /// </summary>
        public bool IsLocalMode { get; private set; } = false;
        /// <summary>
        /// Description:使用者的工作資料夾名稱(OAM 帳號或 LocalMode)
        /// </summary>
        public string AccountFolderName => IsLocalMode ? LocalModeAccountName : OAMControl.CurrentUserInformation.data.accountId;

        #endregion
        /// <summary>
        /// Description:取得儲存的本地帳號列表
        /// </summary>
        /// <returns></returns>
        public List<AccountModel> LoadAccountList()
        {
            // A missing file yields an empty list, and _accountList is replaced even then, which
            // drops any accounts already held in memory.
            List<AccountModel> resAccountList = new List<AccountModel>();
            //嘗試讀取本地的帳號記錄
            if (File.Exists(DefaultFileName))
            {
                // Any failure is logged and not rethrown, including a file whose JSON is null,
                // which makes the loop throw; accounts added before the failure are kept.
                try
                {
                    string jsonString = File.ReadAllText(DefaultFileName);
                    List<AccountModel> accountList = JsonConvert.DeserializeObject<List<AccountModel>>(jsonString);
                    foreach (AccountModel account in accountList)
                    {
                        // Both fields receive the decrypted stored value, normally the MD5 string
                        // written by Save, and Save treats the pair as an unchanged hash because
                        // they are equal; if decryption fails, both become empty strings.
                        account.PasswordHashString = account.Password = DataProtectionHelper.DecryptData(account.PasswordEncrypt);
                        resAccountList.Add(account);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("LoadAccountList", ex.Message);
                }
            }
            _accountList = resAccountList;
            return resAccountList;
        }
        /// <summary>
        /// Description:讀取舊版於套件根目錄的帳號資料
        /// </summary>
        public AccountModel LoadLegacyAccount()
        {
            // Reads from the legacy root folder rather than the current directory, and returns
            // only the first account with its password fields exactly as stored.
            string legacyFile = Path.Combine(WorkingDirectoryHelper.Instance.LegacyRootDirectory, DefaultFileName);
            if (!File.Exists(legacyFile))
            {
                return null;
            }
            try
            {
                List<AccountModel> accountList = JsonConvert.DeserializeObject<List<AccountModel>>(File.ReadAllText(legacyFile));
                // Gives null for an empty array or a null JSON list, just as a missing file or a
                // read error does.
                return accountList?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                WriteLog("LoadLegacyAccount", ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Description:儲存帳號訊息
        /// </summary>
        public void Save()
        {
            //對被加密的密碼進行DPAPI加密
            foreach (AccountModel account in _accountList)
            {
                // A loaded account holds its stored value in Password and PasswordHashString. A
                // stored MD5 (32 upper-case hex digits) is kept; an older plain-text one is hashed.
                bool isStoredHash = account.PasswordHashString != null && account.Password == account.PasswordHashString
                                    && Regex.IsMatch(account.Password, "^[0-9A-F]{32}$");
                // An account loaded from disk holds the same 32-digit hash in both fields, so it
                // is re-encrypted unchanged. A new account whose Password is plain text and whose
                // PasswordHashString is null is hashed with ToMD5 first. Hashing a stored hash
                // again would stop it matching the user's password.
                string temp_pw = isStoredHash ? account.Password : DataProtectionHelper.ToMD5(account.Password);
                // EncryptData returns an empty string on any failure, and that empty string is
                // what gets saved.
                account.PasswordEncrypt = DataProtectionHelper.EncryptData(temp_pw);
            }
            //進行json的儲存
            try
            {
                string jsonString = JsonConvert.SerializeObject(_accountList);
                // The file is left Hidden and System after each save; those attributes are cleared
                // first because Windows refuses to overwrite a hidden file through WriteAllText.
                if (File.Exists(DefaultFileName))
                {
                    File.SetAttributes(DefaultFileName, FileAttributes.Normal);
                }
                File.WriteAllText(DefaultFileName, jsonString);
                File.SetAttributes(DefaultFileName, FileAttributes.Hidden | FileAttributes.System);
            }
            catch (Exception ex)
            {
                // Write errors are only logged, so the caller gets no signal that nothing was
                // saved.
                WriteLog("Save", ex.Message);
            }
        }
        /// <summary>
        /// Description:儲存單一帳號訊息
        /// </summary>
        /// <param name="account"></param>
        public void Save(AccountModel account)
        {
            // The match is on the exact, case-sensitive Username, unlike the case-insensitive
            // lookups in Login and CheckUsernameExist, so a name that differs only in case is
            // added as a new account.
            AccountModel resAccount = _accountList.FirstOrDefault(x => x.Username == account.Username);
            //若有原始資料將其移除，再加入新的資料，若沒有則直接加入
            if (resAccount != null)
            {
                _accountList.Remove(resAccount);
                // The replacement moves to the end of the list and keeps whatever CreateTime the
                // caller gave it; this can change which account counts as first for the hint
                // lookups.
                _accountList.Add(account);
            }
            else
            {
                account.CreateTime = DateTime.Now;
                _accountList.Add(account);
            }
            // Re-encrypts and rewrites every account, not just this one.
            Save();
        }
        /// <summary>
        /// Descrption:檢查帳號是否存在
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public bool CheckUsernameExist(string username)
        {
            //檢查使用者名稱是否存在
            AccountModel resAccount = _accountList.FirstOrDefault(x => string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase));
            // When the name is unknown, the hint becomes the first stored account's hint, or null
            // if the list is empty; a found name leaves LastPasswordHint unchanged.
            if (resAccount == null)
            {
                string lastHint = _accountList.ElementAtOrDefault(0)?.PasswordHint;
                LastPasswordHint = lastHint;
            }
            return resAccount != null;
        }
        /// <summary>
        /// Description:使用帳號進行登入
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool Login(string username, string password)
        {
            // With no stored accounts this returns before touching LastPasswordHint, so the hint
            // keeps its previous value.
            if (_accountList.Count == 0)
            {
                return false;
            }
            //檢查密碼是否正確(舊版的是明碼；新版為 MD5，相容兩者)
            string password_md5 = DataProtectionHelper.ToMD5(password);
            // The username comparison ignores case. A login succeeds when Password equals the
            // typed text, as for an account still holding plain text, or when PasswordHashString
            // equals its MD5, as for accounts loaded from disk.
            AccountModel resAccount = _accountList.FirstOrDefault(x => string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase));     
            //若密碼錯誤，則回傳密碼提示
            if (resAccount == null)
            {
                // For an unknown name, the first stored account's hint is offered.
                string lastHint = _accountList.ElementAtOrDefault(0)?.PasswordHint;
                LastPasswordHint = lastHint;
                return false;
            }
            else if (resAccount.Password != password && resAccount.PasswordHashString != password_md5)
            {
                // For a known name with a wrong password, the account's own hint is offered.
                string lastHint = resAccount.PasswordHint;
                LastPasswordHint = lastHint;
                return false;
            }
            //登入成功，紀錄時間
            resAccount.LastLoginTime = DateTime.Now;
            CurrentAccount = resAccount;
            return true;
        }
        /// <summary>
        /// Description:使用密碼進行自動登入
        /// </summary>
        /// <param name="username"></param>
        /// <param name="autLoginKey"></param>
        /// <returns></returns>
        public bool AutoLogin(string username, string autLoginKey)
        {
            if (_accountList.Count == 0)
            {
                return false;
            }
            //檢查密碼是否正確
            string password_md5 = autLoginKey;
            // The key is compared directly with PasswordHashString, so the caller passes the
            // stored MD5 string and not the typed password.
            AccountModel resAccount = _accountList.FirstOrDefault(x => string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase));
            //若密碼錯誤，則回傳密碼提示
            if (resAccount == null)
            {
                string lastHint = _accountList.ElementAtOrDefault(0)?.PasswordHint;
                LastPasswordHint = lastHint;
                return false;
            }
            else if (resAccount.PasswordHashString != password_md5)
            {
                string lastHint = resAccount.PasswordHint;
                LastPasswordHint = lastHint;
                return false;
            }
            //登入成功，紀錄時間
            resAccount.LastLoginTime = DateTime.Now;
            CurrentAccount = resAccount;
            return true;
        }
        /// <summary>
        /// Description:檢查使用者名稱格式
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public bool CheckUsernameFormat(string username)
        {
            // Null or empty names fail, as does any name containing one of the listed characters;
            // for example, "ann/b" returns false and "ann.b" returns true.
            if (username != "" && username != null)
            {
                string mark_string = "/\\[]:|<>+=;,?*%";
                for (int i = 0; i < mark_string.Length; i++)
                {
                    char c = mark_string[i];
                    if (username.IndexOf(c) >= 0)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Description:檢查密碼格式
        /// </summary>
        /// <param name="pw"></param>
        /// <returns></returns>
        public bool CheckPasswordFormat(string pw)
        {
            if (pw != "" && pw != null)
            {
                //無重複字串
                string repeat = @"(.)\1\1";
                //長度在10-128以內的
                string length = @".{10,128}";
                //包含大小寫
                string upperCase = @"[A-Z]";
                string lowerCase = @"[a-z]";
                //含有標點符號
                string symbol = "[!#$%&'()*+,-./:;<=>?@[\\]^_`{|}~\"]";
                List<bool> results = new List<bool>();
                // Fails on any character repeated three times in a row, such as "aaa" or "111";
                // two in a row is allowed.
                results.Add(!new Regex(repeat).IsMatch(pw));
                results.Add(new Regex(length).IsMatch(pw));
                results.Add(new Regex(upperCase).IsMatch(pw) && new Regex(lowerCase).IsMatch(pw));
                results.Add(new Regex(symbol).IsMatch(pw));
                // The count must exceed 3, so all four tests must pass. For example, "Abcdefgh1!"
                // passes, while "Abcdeeef1!" fails on "eee".
                bool isPass = results.FindAll((x) => { return x; }).Count > 3;
                return isPass;
            }
            return false;
        }
        /// <summary>
        /// Description:檢查密碼提示格式
        /// </summary>
        /// <param name="pw"></param>
        /// <param name="hint"></param>
        /// <returns></returns>
        public bool CheckPasswordHintFormat(string pw, string hint)
        {
            // A null or empty hint fails, as does any hint containing the password. An empty pw is
            // found at index 0, so every hint fails in that case, and pw must not be null because
            // IndexOf would throw.
            if (hint != "" && hint != null)
            {
                //檢查使用密碼不能在提示裡面
                if (hint.IndexOf(pw) >= 0)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public bool LoginByOAM(string token, UserInfo userInfo, LicenseInfo licenseInfo,UserRoleIDData userRole)
        {
            // Builds a new account from the OAM responses on every call; the account is neither
            // added to _accountList nor written to the file.
            AccountModel resAccount = new AccountModel();
            resAccount.Username = userInfo.data.name;
            resAccount.IsOAMAccount = true;
            resAccount.AccountID = userInfo.data.accountId;
            resAccount.AccountEmail = userInfo.data.email;
            resAccount.CreateTime = userInfo.data.createdDatetime;
            resAccount.OAMLicenseData = licenseInfo.data;
            resAccount.UserRoleType = userRole.GetRoleType();
            resAccount.LastLoginTime = DateTime.Now;
            IsLoginOAM = true;
            CurrentAccount = resAccount;
            // Clearing local mode makes AccountFolderName switch to the OAM accountId.
            IsLocalMode = false;
            return true;
        }

        /// <summary>
        /// Description: 使用者已閱讀免責聲明並勾選認知後,以無 OAM 模式進入(OMSH/OMSC 部分功能將於打開時提示無法使用)
        /// </summary>
        public void LoginByLocalMode()
        {
            // Only IsLocalMode and CurrentAccount change here; IsLoginOAM keeps its previous
            // value.
            WriteLog("LoginByLocalMode", "Continue without an OAM account, OMSH and OMSC are unavailable.");
            IsLocalMode = true;
            // The local account gets the CAdmin role and uses LocalModeAccountName as both its
            // name and its ID.
            CurrentAccount = new AccountModel()
            {
                Username = LocalModeAccountName,
                AccountID = LocalModeAccountName,
                UserRoleType = OMSCUserRoles.CAdmin,
                CreateTime = DateTime.Now,
                LastLoginTime = DateTime.Now
            };
        }

        /// <summary>
        /// Description:紀錄操作記錄
        /// </summary>
        private void WriteLog(string method,string log)
        {
            // Messages come out as "<MONITOR> <AccountManager> [Save]:..." and are passed to
            // SingletonCmd's broadcast.
            string resString = $"<MONITOR> <{nameof(AccountManager)}> [{method}]:{log}";
            SingletonCmd.Instance.BroadcastMsg(resString);
        }
    }
}
