/*
 * Tests the Validator's trial, validity and licence-file lookup when no real licence is present,
 * and UI.InjectTrialMessage on a bare Page. Each test runs in a fresh temporary current directory.
 */
using System;
using System.IO;
using System.Web.UI;
using Xunit;

namespace Umbraco.Licensing.Tests
{
    /// <summary>
    /// Not hosted, the validator reads licence files from the current directory: each test runs in its own
    /// temporary directory (tests that change the current directory share one collection, so none run at once).
    /// </summary>
    [Collection("CurrentDirectory")]
    public class ValidatorTests : IDisposable
    {
        /// <summary>
        /// Minimal licence parameters that name the product; every test passes this same value.
        /// </summary>
        private const string Parameters = "<EncryptedLicenseParameters><ProductName>UmbracoCourier</ProductName></EncryptedLicenseParameters>";
        private readonly string _previousDirectory = Directory.GetCurrentDirectory();
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "licensing-" + Guid.NewGuid().ToString("N"));

        public ValidatorTests()
        {
            Directory.CreateDirectory(_directory);
            Directory.SetCurrentDirectory(_directory);
        }

        public void Dispose()
        {
            // The previous directory is restored before the delete, since on Windows a process's
            // current directory cannot be removed.
            Directory.SetCurrentDirectory(_previousDirectory);
            Directory.Delete(_directory, true);
        }

        [Fact]
        public void NoLicenceFile_IsTrialAndInvalid()
        {
            var validator = new Validator("UmbracoCourier", Parameters);

            Assert.True(validator.IsTrial());
            Assert.True(validator.IsInvalid());
            Assert.False(validator.IsValid());
        }

        [Fact]
        public void UnreadableLicenceFile_IsTrialAndInvalid()
        {
            // A file with the product's .lic name but garbage content must count as trial and
            // invalid, just like having no file.
            File.WriteAllText(Path.Combine(_directory, "UmbracoCourier.lic"), "not a licence");
            var validator = new Validator("UmbracoCourier", Parameters);

            Assert.True(validator.IsTrial());
            Assert.True(validator.IsInvalid());
            Assert.False(validator.IsValid());
        }

        [Fact]
        public void LicenceFiles_AreFoundWhateverTheCaseOfTheProductPrefix()
        {
            // The prefix is lower-case and a domain follows an underscore, so the lookup has to
            // ignore case and accept names with a suffix.
            File.WriteAllText(Path.Combine(_directory, "umbracoForms_example.com.lic"), "not a licence");

            Assert.True(new Validator("UmbracoForms", Parameters).HasProductLicenseFiles());
        }

        [Fact]
        public void GetLicenseLimitations_WithoutLicence_SaysNoIpsOrDomains()
        {
            var validator = new Validator("UmbracoCourier", Parameters);

            // This exact text, trailing newline included, is what the validator returns when no
            // licence supplies IPs or domains.
            Assert.Equal("- This license is *not* associated with any ips or domains at all\n", validator.GetLicenseLimitations());
        }

        [Fact]
        public void InjectTrialMessage_InTrial_AddsTheMessageAtTheTop()
        {
            var page = new Page();
            page.Controls.Add(new LiteralControl("content"));

            UI.InjectTrialMessage(new Validator("UmbracoForms", Parameters), "Trial mode", page);

            // One control more than before, with the message first, shows it was inserted ahead of
            // the existing content rather than appended.
            Assert.Equal(2, page.Controls.Count);
            Assert.Contains("Trial mode", ((LiteralControl)page.Controls[0]).Text);
        }
    }
}
