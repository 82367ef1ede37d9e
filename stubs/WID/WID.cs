// Stand-in for the account service's SDK, which can't be had here. Accounts, the codes sent and
// the signed-in account live in WIDState.json beside the running exe; no licence is ever granted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Wondershare.AppFramework.Services;
using Wondershare.AppFramework.Tasks;
using Wondershare.WondershareID.Services;

namespace Wondershare.WondershareID
{
    public static class WID
    {
        private const int EmptyAccount = 1, AccountExists = 2, UnknownAccount = 3, EmptyPassword = 4,
            WrongCode = 5, WrongPassword = 6;
        private static readonly string[] Refusals = { "", "The account is empty.",
            "The account is already registered.", "The account is not registered.",
            "The password is empty.", "The verification code is wrong.", "The password is wrong." };
        private static readonly Random random = new Random();

        private class Account
        {
            public string Password;
            public AccountType Type;
        }

        private class State
        {
            public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
            public Dictionary<string, string> Codes = new Dictionary<string, string>();
            public string Logon;
        }

        private static string StatePath
        {
            get { return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "WIDState.json"); }
        }

        private static State Load()
        {
            return File.Exists(StatePath) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(StatePath)) : new State();
        }

        /// <summary>
        /// Runs one call on the stored state, keeps the state when the call returns 0 and completes
        /// with that code and its text.
        /// </summary>
        private static IAsyncTask Change(Func<State, int> call)
        {
            State state = Load();
            int errorCode = call(state);
            if (errorCode == 0)
            {
                File.WriteAllText(StatePath, JsonConvert.SerializeObject(state));
            }
            return new CompletedTask(errorCode, Refusals[errorCode]);
        }

        private static int CheckCode(State state, string account, string password, string verifyCode)
        {
            string sent;
            if (string.IsNullOrEmpty(password))
            {
                return EmptyPassword;
            }
            return state.Codes.TryGetValue(account, out sent) && sent == verifyCode ? 0 : WrongCode;
        }

        public static bool OnStart(string clientKey, int productId, string language, string appKey)
        {
            Load();
            return true;
        }

        public static IAsyncTask LoadLicenses(SyncLoadKind kind)
        {
            return new CompletedTask(0, "");
        }

        public static IAsyncTask SendVerificationCode(AccountType type, string account, OpereateType operate)
        {
            return Change(state =>
            {
                if (string.IsNullOrEmpty(account))
                {
                    return EmptyAccount;
                }
                bool known = state.Accounts.ContainsKey(account);
                if (operate == OpereateType.Register && known)
                {
                    return AccountExists;
                }
                if (operate == OpereateType.Reset && !known)
                {
                    return UnknownAccount;
                }
                string code = random.Next(100000, 1000000).ToString();
                state.Codes[account] = code;
                Console.WriteLine("Verification code for " + type + " account " + account + ": " + code);
                return 0;
            });
        }

        public static IAsyncTask Register(string account, string password, string verifyCode, AccountType type)
        {
            return Change(state =>
            {
                int errorCode = state.Accounts.ContainsKey(account) ? AccountExists : CheckCode(state, account, password, verifyCode);
                if (errorCode == 0)
                {
                    state.Accounts[account] = new Account { Password = password, Type = type };
                }
                return errorCode;
            });
        }

        public static IAsyncTask ResetPassword(string account, string password, string verifyCode, AccountType type)
        {
            return Change(state =>
            {
                int errorCode = !state.Accounts.ContainsKey(account) ? UnknownAccount : CheckCode(state, account, password, verifyCode);
                if (errorCode == 0)
                {
                    state.Accounts[account].Password = password;
                }
                return errorCode;
            });
        }

        public static IAsyncTask Login(string account, string password)
        {
            return Change(state =>
            {
                Account known;
                if (!state.Accounts.TryGetValue(account, out known))
                {
                    return UnknownAccount;
                }
                if (known.Password != password)
                {
                    return WrongPassword;
                }
                state.Logon = account;
                return 0;
            });
        }

        public static IAsyncTask Logout()
        {
            return Change(state =>
            {
                state.Logon = null;
                return 0;
            });
        }

        public static bool HasLogon
        {
            get { return Load().Logon != null; }
        }

        public static AccountInfo LogonMember
        {
            get
            {
                State state = Load();
                bool mobile = state.Accounts[state.Logon].Type == AccountType.Mobile;
                return new AccountInfo { Email = mobile ? null : state.Logon, Mobile = mobile ? state.Logon : null };
            }
        }

        /// <summary>
        /// The licence server's stand-in: it refuses every licence.
        /// </summary>
        public static WAFLicenseInfo GetLicense(string clientKey)
        {
            return null;
        }

        public static AuthorizationStatus CheckAuth(string clientKey, string appKey)
        {
            return AuthorizationStatus.NotAuthorized;
        }
    }
}
