/*
 * Runs a short demonstration of CommonCS helpers on command-line input. The first argument is
 * encrypted and then decrypted again with a fixed key and IV. The remaining arguments are read as
 * prices, paired with day numbers, and passed to the average, deviation, slope and interpolation
 * helpers. A few suffixed figures are then parsed, and an ftyp box is written to memory and
 * printed as hex. Each step stands alone.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CommonCS;
using H;

namespace CommonCS.Example
{
    /// <summary>
    /// A few of CommonCS's helpers on the program's own input: a password kept encrypted, a regression
    /// of prices, financial figures read from text, and a small MP4 file header.
    /// Usage: mono CommonCS.Example.exe [password] [price ...]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string sPassword = args.Length > 0 ? args[0] : "ftp-secret";
            // Every argument after the first is a price, and double.Parse throws FormatException
            // on any that is not a number; with fewer than two arguments the five built-in prices
            // are used.
            double[] adPrices = args.Length > 1 ? args.Skip(1).Select(double.Parse).ToArray() : new double[] { 10.0, 10.5, 11.2, 11.8, 12.1 };

            byte[] abKey = Encoding.ASCII.GetBytes("0123456789abcdef");
            byte[] abIV = Encoding.ASCII.GetBytes("fedcba9876543210");
            string sEncrypted = Encryption.RijndaelEncryptStringToString(sPassword, abKey, abIV, PaddingMode.None);
            Console.WriteLine("Encrypted password: " + sEncrypted);
            // Decrypt is given the same key, IV and padding mode that encrypted the text, so the
            // round trip can return it.
            Console.WriteLine("Decrypted password: " + Encryption.Decrypt(sEncrypted, abKey, abIV, PaddingMode.None));

            // The x values are the days 1 to n; for the default prices that is 1 to 5, so the
            // slope is the change per day.
            ArrayList alDays = new ArrayList(Enumerable.Range(1, adPrices.Length).Select(i => (double)i).ToArray());
            ArrayList alPrices = new ArrayList(adPrices);
            Console.WriteLine("Average price: " + HMath.AVG(alPrices).ToString("0.###"));
            Console.WriteLine("Standard deviation: " + HMath.STDEV(alPrices).ToString("0.###"));
            Console.WriteLine("Price change per day: " + HMath.GetLinearSlope(alPrices, alDays).ToString("0.###"));
            // With five prices dDay is 4.5, halfway between the last two days.
            double dDay = adPrices.Length - 0.5;
            Console.WriteLine("Interpolated price on day " + dDay + ": " + HMath.Interpolate(dDay, alDays, alPrices, 2).ToString("0.###"));

            foreach (string s in new[] { "47.65B", "12%", "3.5M" })
                Console.WriteLine("Figure " + s + " = " + HInvestment.ParseFinancialFloat(s));

            FileTypeBox ftyp = new FileTypeBox { sMajorBrand = "isom", minor_version = 512 };
            ftyp.compatible_brands.Add("mp41");
            using (MemoryStream ms = new MemoryStream())
            {
                ftyp.Write(ms);
                // ToArray takes every byte that Write put into the stream.
                Console.WriteLine("MP4 ftyp box: " + BitConverter.ToString(ms.ToArray()));
            }
        }
    }
}
