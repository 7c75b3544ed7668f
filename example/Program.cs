using System;
using System.Text;
using Brivetor.NetSign.Agent;

namespace Brivetor.NetSign.Example
{
    /// <summary>
    /// Signs a text on the server, verifies the signature asking for the certificate back, and
    /// prints what came back. Arguments: IP PORT SUBJECT TEXT.
    /// </summary>
    public class Program
    {
        public static void Main(String[] args)
        {
            NetSignAgent.Initialize(ConnectionParameter.GetInstance(args[0], int.Parse(args[1])));
            NSMessageOpt signed = NetSignAgent.AttachedSignature(Encoding.Default.GetBytes(args[3]), args[2], "SHA256", false);
            String signature = Convert.ToBase64String(signed.GetCryptoText());
            NSMessageOpt verified = NetSignAgent.AttachedVerify(signature, null, true);
            Console.WriteLine("Signature: " + signature);
            Console.WriteLine("Signer: " + verified.GetSignSubject());
            Console.WriteLine("Valid from " + verified.GetSignStartTime() + " to " + verified.GetSignEndtime());
            Console.WriteLine("Verified text: " + Encoding.Default.GetString(verified.GetPlainText()));
        }
    }
}
