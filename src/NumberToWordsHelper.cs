/*
 * Spells numbers out in English, either as a plain figure with "point" and each of two decimal
 * digits, or as an amount of Ringgit and Cents. The int and double overloads convert to decimal
 * and reuse one routine, which passes the whole part to a recursive converter.
 */
using System;
using System.Text;

namespace MIROVIA.Services.LY.DAL
{
	public static class NumberToWordsHelper
	{
		/// <summary>
		/// Indexed both by values 0–19 and by single decimal digits.
		/// </summary>
		private static readonly string[] EnUnits = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen" };
		private static readonly string[] EnTens = { "zero", "ten", "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety" };
		private static readonly string[] MlUnits = { "kosong", "satu", "dua", "tiga", "empat", "lima", "enam", "tujuh", "lapan", "sembilan", "sepuluh", "sebelas", "dua belas", "tiga belas", "empat belas", "lima belas", "enam belas", "tujuh belas", "lapan belas", "sembilan belas" };
		private static readonly string[] MlTens = { "kosong", "sepuluh", "dua puluh", "tiga puluh", "empat puluh", "lima puluh", "enam puluh", "tujuh puluh", "lapan puluh", "sembilan puluh" };

		public static string ToWords(int number, string langage = "en", int? type = null) => ToWords((decimal)number, langage, type);
		/// <summary>
		/// Converting a double that is NaN, infinite or beyond the decimal range throws
		/// OverflowException.
		/// </summary>
		public static string ToWords(double number, string langage = "en", int? type = null) => ToWords((decimal)number, langage, type);

		public static string ToWords(decimal number, string langage = "en", int? type = null)
		{
			long integerPart = (long)Math.Floor(number);
			// Only two places are kept and any further ones are truncated, so 3.456 gives 45. 2.05
			// gives 5, printed as "05" so it reads "point zero five".
			int decimalPart = (int)((number - integerPart) * 100);

			string words;

			if (langage == "en")
			{
				words = ConvertIntegerToWords_English(integerPart);
				if (decimalPart > 0)
				{
					words += " point";
					string dec = decimalPart.ToString("00");
					for (int i = 0; i < dec.Length; i++)
					{
						words += " " + EnUnits[dec[i] - '0'];
					}
				}
			}
			else
			{
				// Any langage other than "en" takes this branch. 12.25 reads "twelve Ringgit and
				// twenty-five Cents", and 12.01 ends in "one Cent".
				words = ConvertIntegerToWords_English(integerPart) + " Ringgit";
				if (decimalPart > 0)
				{
					words += " and " + ConvertIntegerToWords_English(decimalPart) + " Cent";
					if (decimalPart != 1) words += "s";
				}
			}

			// Only type 1 changes the case; null or any other value keeps lower case.
			if (type == 1) words = words.ToUpper();
			return words;
		}

		private static string ConvertIntegerToWords_English(long number)
		{
			if (number == 0) return "zero";
			if (number < 0) return "minus " + ConvertIntegerToWords_English(Math.Abs(number));

			StringBuilder words = new StringBuilder();

			if ((number / 1000000) > 0)
			{
				words.Append(ConvertIntegerToWords_English(number / 1000000) + " million ");
				number %= 1000000;
			}
			if ((number / 1000) > 0)
			{
				words.Append(ConvertIntegerToWords_English(number / 1000) + " thousand ");
				number %= 1000;
			}
			if ((number / 100) > 0)
			{
				words.Append(ConvertIntegerToWords_English(number / 100) + " hundred ");
				number %= 100;
			}
			if (number > 0)
			{
				// Inserts "and" only when a higher group comes before and the text doesn't end in
				// "hundred". 1005 gives "one thousand and five", while 1205 gives "one thousand
				// two hundred five".
				if (words.Length != 0 && !words.ToString().TrimEnd().EndsWith("hundred"))
				{
					words.Append("and ");
				}

				if (number < 20)
					words.Append(EnUnits[number]);
				else
				{
					words.Append(EnTens[number / 10]);
					if ((number % 10) > 0)
						words.Append("-" + EnUnits[number % 10]);
				}
			}

			return words.ToString().Trim();
		}
	}
}
