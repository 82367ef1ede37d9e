using System.Collections;
using System.IO;
using System.Threading;
using Wondershare.AppFramework.Services;
using Wondershare.AppFramework.Tasks;
using Wondershare.WondershareID;
using Wondershare.WondershareID.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AuthorizeWSID
{
    class WIDManager
    {
        private const string clientKey = "recoverit_client_win";
        private const string AppKey = "YOUR_APP_KEY";
        private bool waiting;
        private AccountType authorizeType;
        private OpereateType opereateType;
        private string account = "";
        private string password = "";
        private string verifyCode = "";
        private string opertorModel = "";
        private string jsonFilePath = "";
        private string languageName = "zh-CN";

        public WIDManager()
        {
        }

        public void DoAuthorize(string[] args)
        {

            // Writes an empty-licence result first, so a missing request file or a failed start
            // still leaves a fresh result file.
            WriteLicenseInfo(null, "", "");
            // 获取当前程序的路径
            this.jsonFilePath = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "Authorize.json");
            if (!File.Exists(this.jsonFilePath))
            {
                return;
            }
            ReadJson();
            // The request file is read before start-up because the language passed here comes from
            // it; with no "Language" key it stays zh-CN.
            if (WID.OnStart(WIDManager.clientKey, 4516, this.languageName, WIDManager.AppKey))
            {
                this.waiting = true;
                IAsyncTask asyncTask = WID.LoadLicenses(SyncLoadKind.Recursive);
                asyncTask.Completed += new SyncCompletedHandler(OnLoadLicensesCompleted);

                // Busy-waits until a completion handler clears the flag; if the load or action
                // task never completes, the process never exits.
                while (waiting)
                {
                    Thread.Sleep(100);
                }
            }

        }

        /// <summary>
        /// Writes the result and always releases the wait loop.
        /// </summary>
        private void QueryAuthorize(string errorCode, string errorText)
        {
            if (!WID.HasLogon)
            {
                WriteLicenseInfo(null, errorCode, errorText);
                this.waiting = false;
                return;
            }

            // When logged on but the licence is missing or invalid, the empty-licence record is
            // written with the action's error code and text.
            WAFLicenseInfo wAFLicenseInfo = WID.GetLicense(clientKey);
            if (wAFLicenseInfo != null && wAFLicenseInfo.IsValid)
            {
                WriteLicenseInfo(wAFLicenseInfo, errorCode, errorText);
            }
            else
            {
                WriteLicenseInfo(null, errorCode, errorText);
            }

            this.waiting = false;
        }

        private void OnTaskCompleted(object sender, SyncCompletedEventArgs e)
        {
            // The result file reports the action's own error code and text alongside the current
            // licence state.
            this.QueryAuthorize(e.ErrorCode.ToString(), e.ErrorText.ToString());
            this.waiting = false;
        }

        /// <summary>
        /// Each action starts only after licences have loaded. An unrecognised or empty
        /// OpertorModel starts nothing and clears the wait flag, leaving the file from the start
        /// of the run.
        /// </summary>
        private void OnLoadLicensesCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (this.opertorModel == "Login")
            {
                IAsyncTask asyncTask = WID.Login(account, password);
                asyncTask.Completed += new SyncCompletedHandler(OnTaskCompleted);
            }
            else if (this.opertorModel == "Logout")
            {
                IAsyncTask asyncTask = WID.Logout();
                asyncTask.Completed += new SyncCompletedHandler(OnTaskCompleted);
            }
            else if (this.opertorModel == "SendVerificationCode")
            {
                IAsyncTask asyncTask = WID.SendVerificationCode(authorizeType, account, opereateType);
                asyncTask.Completed += new SyncCompletedHandler(OnTaskCompleted);
            }
            else  if (this.opertorModel == "Register")
            {
                IAsyncTask asyncTask = WID.Register(account, password, verifyCode, authorizeType);
                asyncTask.Completed += new SyncCompletedHandler(OnTaskCompleted);
            }
            else if(this.opertorModel == "ResetPassword")
            {
               IAsyncTask asyncTask = WID.ResetPassword(account, password, verifyCode, authorizeType);
                asyncTask.Completed += new SyncCompletedHandler(OnTaskCompleted);
            }
            else if(this.opertorModel == "QueryAuthorize")
            {
                this.QueryAuthorize("","");
            }
            else
            {
                this.waiting = false;
            }

        }


        //从本地文件中读取Json数据，转为对象
        private void ReadJson()
        {
            using (StreamReader reader = File.OpenText(this.jsonFilePath))
            using (JsonTextReader jsonReader = new JsonTextReader(reader))
            {
                JObject jObject = (JObject)JToken.ReadFrom(jsonReader);
               

                // OpertorModel is the only required key; every other key keeps its default when
                // absent.
                this.opertorModel = jObject["OpertorModel"].ToString();
                if (jObject["Language"] != null)
                {
                    this.languageName = jObject["Language"].ToString();

                }

                if (jObject["Account"] != null)
                {
                    this.account = jObject["Account"].ToString();

                }
                if (jObject["Password"] != null)
                {
                    this.password = jObject["Password"].ToString();
                }

                if (jObject["VerifyCode"] != null)
                {
                    this.verifyCode = jObject["VerifyCode"].ToString();
                }
                if (jObject["AuthorizeType"] != null)
                {
                    ConvertAuthorizeType(jObject["AuthorizeType"].ToString());
                }

                if (jObject["OpereateType"] != null)
                {
                    ConvertOpereateType(jObject["OpereateType"].ToString());
                }
            }
        }
        /// <summary>
        /// Only "email" and "mobile" are recognised; any other value leaves the account type at its
        /// default.
        /// </summary>
        private void ConvertAuthorizeType(string text)
        {
            if (text == "email")
            {
                this.authorizeType = AccountType.Email;
            }
            else if (text == "mobile")
            {
                this.authorizeType = AccountType.Mobile;
            }
        }
        /// <summary>
        /// Only "register" and "reset" are recognised; other values keep the default operation
        /// type.
        /// </summary>
        private void ConvertOpereateType(string text)
        {
            if (text == "register")
            {
                this.opereateType = OpereateType.Register;
            }
            else if (text == "reset")
            {
                this.opereateType = OpereateType.Reset;
            }
        }

        private void WriteLicenseInfo(WAFLicenseInfo licenseInfo, string errorCode, string errorText)
        {
            Hashtable hashtable = new Hashtable();
            string resultFilePath = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "AuthorizeWID.json");
            // Deleting first means a crash before the writer finishes leaves no result file rather
            // than a stale one.
            if (File.Exists(resultFilePath))
            {
                File.Delete(resultFilePath);
            }
            // Null is a placeholder record with every counter "0" and ExpireDate "0000-00-00";
            // values are strings in both branches.
            if (licenseInfo == null)
            {
                hashtable.Add("account", "");
                hashtable.Add("ExpireDate", "0000-00-00");
                hashtable.Add("RemainingNumber", "0");
                hashtable.Add("IsValid", "0");
                hashtable.Add("UsableNumber", "0");
                hashtable.Add("UsedNumber", "0");
                hashtable.Add("AuthorizationStatus", "0");
            }
            else
            {
                string mobile = WID.LogonMember.Mobile;
                // The account shown is the mobile number, falling back to the email when the
                // mobile is null or empty.
                string shownAccount = string.IsNullOrEmpty(mobile) ? WID.LogonMember.Email : mobile;
                hashtable.Add("account", shownAccount);
                AuthorizationStatus authorizationStatus = WID.CheckAuth(clientKey, AppKey);
                // The status is stored as its numeric enum value.
                hashtable.Add("AuthorizationStatus", ((int)authorizationStatus).ToString());
                hashtable.Add("ExpireDate", licenseInfo.ExpireDate.ToString("yyyy-MM-dd"));
                hashtable.Add("RemainingNumber", licenseInfo.RemainingNumber.ToString());
                hashtable.Add("IsValid", licenseInfo.IsValid ? "1" : "0");
                hashtable.Add("UsableNumber", licenseInfo.UsableNumber.ToString());
                hashtable.Add("UsedNumber", licenseInfo.UsedNumber.ToString());
            }
            // Added in both branches, so these two keys are always present; the other keys differ
            // only in value.
            hashtable.Add("OpertorCode", errorCode);
            hashtable.Add("OpertorValue", errorText);

            using (StreamWriter streamWriter = new StreamWriter(resultFilePath))
            {
                JsonSerializer jsonSerializer = new JsonSerializer();
                jsonSerializer.Converters.Add(new Newtonsoft.Json.Converters.JavaScriptDateTimeConverter());
                // Null entries such as a missing email are left out of the JSON rather than
                // written as null.
                jsonSerializer.NullValueHandling = NullValueHandling.Ignore;
                JsonWriter jsonWriter = new JsonTextWriter(streamWriter);
                jsonSerializer.Serialize(jsonWriter, hashtable);
                jsonWriter.Close();
                streamWriter.Close();
            }
        }
    }
}
