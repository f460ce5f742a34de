/*
 * A lazily created singleton that manages a local app password. The constructor loads the saved
 * state once. Afterwards Save, ImportFromLegacyAccount and SetEnabled each update the in-memory
 * fields and then call Write to persist them. The stored record holds the encrypted ToMD5 value of
 * the password, the encrypted hint and an encrypted lock flag tied to the password ciphertext.
 * Verify compares ToMD5 of the input against the hash kept in memory, and Load restores that hash
 * by decrypting PasswordEncrypt. All failures are only logged through SingletonCmd broadcasts.
 */
using Newtonsoft.Json;
using lanlaLia.Model;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace lanlaLia.Tool
{
    public class AppPasswordManager
    {
        /// <summary>
        /// Lazy defers construction, and so the file read in Load, until Instance is first used.
        /// </summary>
        private static readonly Lazy<AppPasswordManager> LazyInstance = new Lazy<AppPasswordManager>(() => new AppPasswordManager());

        public static AppPasswordManager Instance => LazyInstance.Value;

        public const string DefaultFileName = "AppPassword.json";

        private const int HintMaxLength = 32;
        private const int PasswordMinLength = 10;
        private const int PasswordMaxLength = 128;

        private const string LockOffFlag = "0";
        private const string LockOnFlag = "1";

        /// <summary>
        /// Matches one ASCII punctuation character. The hyphen, brackets and backslash are escaped
        /// so the character class stays valid.
        /// </summary>
        private const string SymbolPattern = "[!\"#$%&'()*+,\\-./:;<=>?@\\[\\]^_`{|}~]";

        private AppPasswordModel _model;

        private bool _isEnabled;

        private string _passwordHash = "";

        private AppPasswordManager()
        {
            Load();
        }

        public bool IsSet => !string.IsNullOrEmpty(_model?.PasswordEncrypt);

        /// <summary>
        /// Requires a stored password, so a leftover true flag has no effect once no password
        /// exists.
        /// </summary>
        public bool IsEnabled => IsSet && _isEnabled;

        /// <summary>
        /// Checks each rule independently so a caller can show which ones fail. For null or empty
        /// input it returns a fresh result without evaluating any rule. Example: "abcDEF123!" has
        /// 10 characters and passes length, digit, lowercase, uppercase and symbol.
        /// </summary>
        public static AppPasswordRulesModel CheckPassword(string password)
        {
            AppPasswordRulesModel result = new AppPasswordRulesModel();
            if (string.IsNullOrEmpty(password))
            {
                return result;
            }
            result.IsLengthPassed = password.Length >= PasswordMinLength && password.Length <= PasswordMaxLength;
            result.IsNumberPassed = Regex.IsMatch(password, "[0-9]");
            result.IsLowercasePassed = Regex.IsMatch(password, "[a-z]");
            result.IsUppercasePassed = Regex.IsMatch(password, "[A-Z]");
            result.IsSymbolPassed = Regex.IsMatch(password, SymbolPattern);
            return result;
        }

        /// <summary>
        /// An empty hint returns an unevaluated result. An empty password makes the containment
        /// rule pass. The containment check ignores case: password "Secret1!" with hint "my
        /// secret1! here" fails it.
        /// </summary>
        public static AppPasswordHintRulesModel CheckHint(string password, string hint)
        {
            AppPasswordHintRulesModel result = new AppPasswordHintRulesModel();
            if (string.IsNullOrEmpty(hint))
            {
                return result;
            }
            result.IsLengthPassed = hint.Length <= HintMaxLength;
            result.IsNotContainPasswordPassed = string.IsNullOrEmpty(password)
                || hint.IndexOf(password, StringComparison.OrdinalIgnoreCase) < 0;
            return result;
        }

        public void Save(string password, string hint)
        {
            // Computed before _model is replaced, because IsSet reads _model. A first save enables
            // the lock, and later saves keep its current state.
            bool enabled = !IsSet || _isEnabled;
            string encrypt = DataProtectionHelper.EncryptData(DataProtectionHelper.ToMD5(password));
            _model = new AppPasswordModel
            {
                PasswordEncrypt = encrypt,
                HintEncrypt = DataProtectionHelper.EncryptData(hint),
                LockEncrypt = BuildLockFlag(encrypt, enabled)
            };
            // Keeps the plain ToMD5 value in memory for Verify. Only the encrypted form is written
            // to disk.
            _passwordHash = DataProtectionHelper.ToMD5(password);
            _isEnabled = enabled;
            WriteLog(nameof(Save), $"Enabled:{enabled}");
            Write();
        }

        /// <summary>
        /// Runs only when no password is set yet. The incoming ciphertext is stored as is and must
        /// decrypt to the hash Verify expects. If it doesn't decrypt, nothing changes.
        /// </summary>
        public void ImportFromLegacyAccount(string passwordEncrypt, string hint)
        {
            if (IsSet || string.IsNullOrEmpty(passwordEncrypt))
            {
                return;
            }
            string passwordHash = DataProtectionHelper.DecryptData(passwordEncrypt);
            if (string.IsNullOrEmpty(passwordHash))
            {
                WriteLog(nameof(ImportFromLegacyAccount), "Cannot decrypt the 2.x password, skip the import.");
                return;
            }
            _model = new AppPasswordModel
            {
                PasswordEncrypt = passwordEncrypt,
                HintEncrypt = DataProtectionHelper.EncryptData(hint ?? ""),
                LockEncrypt = BuildLockFlag(passwordEncrypt, true)
            };
            _passwordHash = passwordHash;
            _isEnabled = true;
            WriteLog(nameof(ImportFromLegacyAccount), "Imported the app password from a 2.x local account.");
            Write();
        }

        /// <summary>
        /// Does nothing without a password. Otherwise it rebuilds the lock flag against the current
        /// ciphertext.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            if (!IsSet)
            {
                return;
            }
            _model.LockEncrypt = BuildLockFlag(_model.PasswordEncrypt, enabled);
            _isEnabled = enabled;
            WriteLog(nameof(SetEnabled), Convert.ToString(enabled));
            Write();
        }

        public bool Verify(string password)
        {
            return IsSet && _passwordHash == DataProtectionHelper.ToMD5(password);
        }

        public string GetHint()
        {
            string encrypt = _model?.HintEncrypt;
            return string.IsNullOrEmpty(encrypt) ? "" : DataProtectionHelper.DecryptData(encrypt);
        }

        private static string GetFilePath()
        {
            return Path.Combine(WorkingDirectoryHelper.Instance.GetRootDataDirectory(), DefaultFileName);
        }

        /// <summary>
        /// Encrypts "1|" or "0|" followed by ToMD5 of the password ciphertext, so the flag only
        /// matches the password it was built for.
        /// </summary>
        private static string BuildLockFlag(string passwordEncrypt, bool enabled)
        {
            return DataProtectionHelper.EncryptData((enabled ? LockOnFlag : LockOffFlag) + "|" + DataProtectionHelper.ToMD5(passwordEncrypt));
        }

        /// <summary>
        /// If the flag does not split into two parts, or it was built for a different ciphertext,
        /// the lock counts as enabled. Otherwise only an exact "0" disables it.
        /// </summary>
        private bool ReadLockFlag()
        {
            string[] parts = DataProtectionHelper.DecryptData(_model.LockEncrypt).Split('|');
            if (parts.Length != 2 || parts[1] != DataProtectionHelper.ToMD5(_model.PasswordEncrypt))
            {
                return true;
            }
            return parts[0] != LockOffFlag;
        }

        /// <summary>
        /// A missing file leaves the manager unset. Any exception is logged and not rethrown.
        /// </summary>
        private void Load()
        {
            try
            {
                string filePath = GetFilePath();
                if (!File.Exists(filePath))
                {
                    return;
                }
                _model = JsonConvert.DeserializeObject<AppPasswordModel>(File.ReadAllText(filePath));
                _passwordHash = DataProtectionHelper.DecryptData(_model.PasswordEncrypt);
                _isEnabled = ReadLockFlag();
            }
            catch (Exception ex)
            {
                WriteLog(nameof(Load), ex.Message);
            }
        }

        private void Write()
        {
            try
            {
                string filePath = GetFilePath();
                // Existing attributes are reset to Normal first, because overwriting a hidden or
                // system file fails. Afterwards the file is marked hidden and system again.
                if (File.Exists(filePath))
                {
                    File.SetAttributes(filePath, FileAttributes.Normal);
                }
                File.WriteAllText(filePath, JsonConvert.SerializeObject(_model));
                File.SetAttributes(filePath, FileAttributes.Hidden | FileAttributes.System);
            }
            catch (Exception ex)
            {
                WriteLog(nameof(Write), ex.Message);
            }
        }

        /// <summary>
        /// Prefixes each message with the class and method name, for example "&lt;MONITOR&gt;
        /// &lt;AppPasswordManager&gt; [Save]:Enabled:True".
        /// </summary>
        private static void WriteLog(string method, string log)
        {
            SingletonCmd.Instance.BroadcastMsg("<MONITOR> <" + nameof(AppPasswordManager) + "> [" + method + "]:" + log);
        }
    }
}
