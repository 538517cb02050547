using System;
using Drarotro.Platform.CoreServices100;
using Drarotro.Platform.CoreServices100.Cryptography;
using Drarotro.Platform.CoreServices100.Text;

namespace Example
{
    /// <summary>
    /// Runs a few of the library's classes on its own input. Given the ERPUsers service address
    /// (the stand-in's), it also calls KnowledgeBase.ExecutaTopicId against it.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.WriteLine("MD5 of 'ERP V10': " + new Md5TextChecksumGenerator().Generate("ERP V10"));

            var encryptor = new RijndaelEncryptor();
            // Decryption below uses the same encryptor, so it holds the keys generated here.
            encryptor.GenerateKeys();
            var cipher = encryptor.EncryptText("segredo");
            Console.WriteLine($"Encrypted 'segredo': {cipher} -> decrypted: {encryptor.DecryptText(cipher)}");

            foreach (var password in new[] { "123456", "Tr0ub4dor&3", "correct horse battery staple" })
            {
                Console.WriteLine($"Password score of '{password}': {new Security().PasswordScore(password)}");
            }

            var merger = new Merger { Original = "<p>The quick brown fox</p>", Modified = "<p>The slow brown fox jumps</p>" };
            Console.WriteLine("Merged: " + merger.Merge());

            // The call is made only when an address is given as the first argument.
            if (args.Length > 0)
            {
                Console.WriteLine("ExecutaTopicId: " + KnowledgeBase.ExecutaTopicId(args[0], "<Topic Id=\"42\"/>"));
            }
        }
    }
}
