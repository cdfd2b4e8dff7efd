/*
 * Encrypt is expected to return text that differs from its input and lacks the "Wrong Input."
 * marker, and Decrypt is expected to restore the input whole. Decrypt throws FormatException on
 * text Encrypt did not produce.
 */
using System;
using ArmorSecurity;
using Xunit;

namespace DaldaVio.Tests
{
    public class CriptoGraphyTests
    {
        [Fact]
        public void EncryptStoresCipherTextThatDecryptsWhole()
        {
            string stored = CriptoGraphy.Encrypt("s3cret Pass");
            Assert.NotEqual("s3cret Pass", stored);
            Assert.DoesNotContain("Wrong Input.", stored);
            Assert.Equal("s3cret Pass", CriptoGraphy.Decrypt(stored));
        }

        [Fact]
        public void DecryptOfForeignTextThrows()
        {
            Assert.Throws<FormatException>(() => CriptoGraphy.Decrypt("not its own output"));
        }
    }
}
