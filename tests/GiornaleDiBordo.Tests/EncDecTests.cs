/*
 * Round-trip tests of EncDec's password-based encryption for strings and for byte arrays, and of
 * its failure on a wrong password.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using GiornaleBordoWinServ;
using Xunit;

namespace GiornaleDiBordo.Tests
{
    public class EncDecTests
    {
        [Fact]
        public void TestoCifratoSiDecifraConLaStessaPassword()
        {
            string cifrato = EncDec.Encrypt("Giornale di bordo ITA123456789", "segreta");
            // The ciphertext must differ, so a pass-through would fail.
            Assert.NotEqual("Giornale di bordo ITA123456789", cifrato);
            Assert.Equal("Giornale di bordo ITA123456789", EncDec.Decrypt(cifrato, "segreta"));
        }

        [Fact]
        public void ByteCifratiSiDecifranoConLaStessaPassword()
        {
            byte[] dati = Encoding.ASCII.GetBytes("<MSG><DT>1;2;3</DT></MSG>");
            byte[] cifrati = EncDec.Encrypt(dati, "segreta");
            Assert.Equal(dati, EncDec.Decrypt(cifrati, "segreta"));
        }

        [Fact]
        public void PasswordErrataNonRestituisceIlTesto()
        {
            string cifrato = EncDec.Encrypt("Giornale di bordo", "segreta");
            // A wrong password throws rather than yielding other text.
            Assert.Throws<CryptographicException>(() => EncDec.Decrypt(cifrato, "sbagliata"));
        }
    }
}
