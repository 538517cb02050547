/*
 * Tests RijndaelEncryptor round trips and argument checks, the bounds of Security.PasswordScore,
 * and the License worker that raises ExecuteLicenseValidation with itself as sender and then moves
 * LastValidationDate forward.
 */
using System;
using System.Threading;
using Drarotro.Platform.CoreServices100;
using Drarotro.Platform.CoreServices100.Cryptography;
using Xunit;

namespace Tests.CoreServices
{
    public class SecurityAndLicenseTests
    {
        [Fact]
        public void Rijndael_RoundTripsWithGeneratedKeys()
        {
            var encryptor = new RijndaelEncryptor();
            // Key and IV must be generated before any text can be encrypted.
            Assert.True(encryptor.GenerateKeys());

            var cipher = encryptor.EncryptText("Olá, segredo");

            // The cipher text is compared with the accented original, which shows the text
            // actually changed and that non-ASCII characters survive the round trip.
            Assert.NotEqual("Olá, segredo", cipher);
            Assert.Equal("Olá, segredo", encryptor.DecryptText(cipher));
        }

        [Fact]
        public void Rijndael_RefusesWithoutKeyOrIV()
        {
            // With neither value set the Key is reported, and with only the Key set the IV is, so
            // the Key is checked first.
            Assert.Equal("Key", Assert.Throws<ArgumentNullException>(() => new RijndaelEncryptor().EncryptText("x")).ParamName);
            Assert.Equal("IV", Assert.Throws<ArgumentNullException>(() => new RijndaelEncryptor { Key = "a" }.DecryptText("x")).ParamName);
        }

        [Fact]
        public void PasswordScore_RangesFromOneToFive()
        {
            var security = new Security();

            Assert.Equal(1, security.PasswordScore("123456"));
            Assert.Equal(5, security.PasswordScore("correct-Horse-battery-staple-91!"));
        }

        [Fact]
        public void License_WorkerRunsTheValidationAtOnce()
        {
            var license = new License();
            var called = new ManualResetEventSlim();
            object sender = null;
            license.ExecuteLicenseValidation += s => { sender = s; called.Set(); };
            // Captured before the worker starts, so any validation date the worker stores is at or
            // after it.
            var before = DateTime.Now;

            license.StartWorker();

            // The five second limit makes a missing event fail the test instead of hanging it.
            Assert.True(called.Wait(5000));
            Assert.Same(license, sender);
            // The date may be stored after the handler has run, so this waits for it rather than
            // reading it once.
            SpinWait.SpinUntil(() => license.LastValidationDate >= before, 5000);
            Assert.True(license.LastValidationDate >= before);
        }
    }
}
