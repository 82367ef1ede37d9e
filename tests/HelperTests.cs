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
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public HelperTests()
        {
            Directory.CreateDirectory(folder);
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
        /// Writes the request (none when null), runs the helper and returns its result file and
        /// standard output.
        /// </summary>
        private JObject Run(object request, out string output)
        {
            if (request != null)
            {
                File.WriteAllText(Path.Combine(folder, "Authorize.json"), JsonConvert.SerializeObject(request));
            }
            ProcessStartInfo start = new ProcessStartInfo("mono", "AuthorizeWSID.exe")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(start))
            {
                output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(30000));
            }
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
                Assert.NotEqual("0", (string)result["OpertorCode"]);
                Assert.NotEqual("", (string)result["OpertorValue"]);
                expected["OpertorCode"] = result["OpertorCode"];
                expected["OpertorValue"] = result["OpertorValue"];
            }
            Assert.True(JToken.DeepEquals(expected, result), result.ToString());
        }

        [Fact]
        public void WithoutRequest_ReplacesStaleResultWithEmptyLicence()
        {
            File.WriteAllText(Path.Combine(folder, "AuthorizeWID.json"), "{'account':'stale'}");
            string output;
            AssertEmptyLicence(Run(null, out output), false);
        }
    }
}
