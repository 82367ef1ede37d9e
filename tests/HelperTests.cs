using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AuthorizeWSID.Tests
{
    /// <summary>
    /// Runs the built helper as a user does: in a fresh folder holding a copy of the build output.
    /// </summary>
    public class HelperTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own folder, so no state file, request or result carries over from
        /// another test.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private string output;

        public HelperTests()
        {
            Directory.CreateDirectory(folder);
            // The whole build output is copied because the account state file is kept beside the
            // running exe; this way every run reads and writes state inside this folder.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Writes the request (none when null), runs the helper, keeps its standard output and
        /// returns its result file.
        /// </summary>
        private JObject Run(object request)
        {
            if (request != null)
            {
                File.WriteAllText(Path.Combine(folder, "Authorize.json"), JsonConvert.SerializeObject(request));
            }
            // The helper runs under mono with the folder as its working directory, where the
            // request and result files sit.
            ProcessStartInfo start = new ProcessStartInfo("mono", "AuthorizeWSID.exe")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(start))
            {
                // A helper still running after 30 seconds is killed before the assert fails, so it
                // cannot hold files that Dispose deletes.
                bool exited = process.WaitForExit(30000);
                if (!exited)
                {
                    process.Kill();
                }
                Assert.True(exited);
                // Kept for SendCode and for checks on the line the helper printed.
                output = process.StandardOutput.ReadToEnd();
            }
            // The result goes to a different file name than the request; a run that writes no
            // result throws here.
            return JObject.Parse(File.ReadAllText(Path.Combine(folder, "AuthorizeWID.json")));
        }

        /// <summary>
        /// Checks the empty-licence record, with the action's code and text when it was refused.
        /// </summary>
        private static void AssertEmptyLicence(JObject result, bool refused)
        {
            JObject expected = JObject.Parse("{'account':'','ExpireDate':'0000-00-00','RemainingNumber':'0','IsValid':'0'," +
                "'UsableNumber':'0','UsedNumber':'0','AuthorizationStatus':'0','OpertorCode':'','OpertorValue':''}");
            if (refused)
            {
                // A refusal must carry a nonzero code and a nonempty text. Copying both into the
                // expected record lets DeepEquals check only the other fields, which must still be
                // empty.
                Assert.NotEqual("0", (string)result["OpertorCode"]);
                Assert.NotEqual("", (string)result["OpertorValue"]);
                expected["OpertorCode"] = result["OpertorCode"];
                expected["OpertorValue"] = result["OpertorValue"];
            }
            // DeepEquals also fails on an added or missing field; the message shows the actual
            // record.
            Assert.True(JToken.DeepEquals(expected, result), result.ToString());
        }

        [Fact]
        public void WithoutRequest_ReplacesStaleResultWithEmptyLicence()
        {
            // A record is already there, so the test fails if the helper leaves an old record in
            // place.
            File.WriteAllText(Path.Combine(folder, "AuthorizeWID.json"), "{'account':'stale'}");
            AssertEmptyLicence(Run(null), false);
        }

        private JObject AskCode(string account, string type, string operate)
        {
            return Run(new { OpertorModel = "SendVerificationCode", Account = account, AuthorizeType = type, OpereateType = operate });
        }

        /// <summary>
        /// Asks a code and returns it from the line the account service's stand-in "sends".
        /// </summary>
        private string SendCode(string account, string type, string operate)
        {
            Assert.Equal("0", (string)AskCode(account, type, operate)["OpertorCode"]);
            string line = output.Trim();
            // The code is the end of the printed line and always has six digits, from 100000 to
            // 999999: "...: 482913" gives "482913".
            return line.Substring(line.Length - 6);
        }

        private JObject Register(string account, string type, string verifyCode)
        {
            return Run(new { OpertorModel = "Register", Account = account, Password = "first", VerifyCode = verifyCode, AuthorizeType = type });
        }

        private JObject Login(string account, string password)
        {
            return Run(new { OpertorModel = "Login", Account = account, Password = password });
        }

        private string SignedIn()
        {
            // Null once signed out. The state file must already exist, so call this only after an
            // action has succeeded.
            return (string)JObject.Parse(File.ReadAllText(Path.Combine(folder, "WIDState.json")))["Logon"];
        }

        [Fact]
        public void QueryAuthorize_NotSignedIn_WritesEmptyLicence()
        {
            AssertEmptyLicence(Run(new { OpertorModel = "QueryAuthorize" }), false);
            // A misspelled action starts nothing and leaves the record from the start of the run.
            AssertEmptyLicence(Run(new { OpertorModel = "Query" }), false);
        }

        [Fact]
        public void Register_NeedsTheCodeSentToTheNewAccount()
        {
            string code = SendCode("user@example.com", "email", "register");
            AssertEmptyLicence(Register("user@example.com", "email", "wrong"), true);
            Assert.Equal("0", (string)Register("user@example.com", "email", code)["OpertorCode"]);
            // The account is now registered, so asking for a registration code again is refused.
            AssertEmptyLicence(AskCode("user@example.com", "email", "register"), true);
        }

        [Fact]
        public void Login_ChecksThePassword_AndLogoutSignsOut()
        {
            Register("user@example.com", "email", SendCode("user@example.com", "email", "register"));
            // A wrong password leaves nobody signed in.
            AssertEmptyLicence(Login("user@example.com", "other"), true);
            Assert.Null(SignedIn());
            // The licence server's stand-in refuses every licence, so a sign-in writes the
            // empty-licence record with the action's code.
            Assert.Equal("0", (string)Login("user@example.com", "first")["OpertorCode"]);
            Assert.Equal("user@example.com", SignedIn());
            Assert.Equal("0", (string)Run(new { OpertorModel = "Logout" })["OpertorCode"]);
            Assert.Null(SignedIn());
        }

        [Fact]
        public void ResetPassword_SetsANewPasswordForAMobileAccount()
        {
            Register("13800000000", "mobile", SendCode("13800000000", "mobile", "register"));
            string code = SendCode("13800000000", "mobile", "reset");
            // The account type asked for is printed with the code, which shows that "mobile"
            // reached the account service as a mobile account.
            Assert.Contains("Mobile account 13800000000", output);
            JObject result = Run(new { OpertorModel = "ResetPassword", Account = "13800000000", Password = "second", VerifyCode = code, AuthorizeType = "mobile" });
            Assert.Equal("0", (string)result["OpertorCode"]);
            // After the reset the old password is refused.
            AssertEmptyLicence(Login("13800000000", "first"), true);
            Assert.Equal("0", (string)Login("13800000000", "second")["OpertorCode"]);
            Assert.Equal("13800000000", SignedIn());
        }
    }
}
