using System.Text;
using UnityEngine;

public static class StringBuilderExtensions
{
    // convenience function to make string builders behave like a normal String instance
    public static void Clear(this StringBuilder builder)
    {
        builder.Length = 0;
    }

    /// <summary>
    /// Clears the builder first, so any previous content is lost.
    /// </summary>
    public static string GetTimeString(this StringBuilder builder, float time, bool withHundredths = true)
    {
        builder.Length = 0;
        builder.AppendTime(time, withHundredths);
        return builder.ToString();
    }

    public static void AppendTime(this StringBuilder builder, float time, bool withHundredths = true)
    {
        // AppendTime resets the builder, so it cannot append after existing text despite its name.
        builder.Length = 0;
        // A negative time is written as its size with a minus sign: -5.5 s gives -00:05.50.
        if (time < 0)
        {
            builder.Append('-');
            time = -time;
        }
        // Example: 125.37 s gives minute 2 and second 5, written as 02:05.37.
        float minute = Mathf.Floor(time / 60);
        float second = Mathf.Floor(time - minute * 60);
        builder.Concat((int)minute, 2);
        builder.Append(':');
        builder.Concat((int)second, 2);
        if(withHundredths)
        {
            float hundredths = Mathf.Floor((time - Mathf.Floor(time)) * 100);
            builder.Append('.');
            builder.Concat((int)hundredths, 2);
        }
    }

    // extremely fast method for converting integer numbers to strings and appending
    // the converted string to a StringBuilder
    private static readonly char[] digits = new char[]{'0', '1', '2', '3', '4', '5', '6', '7', '8', '9'};
    /// <summary>
    /// Writes an integer without allocating a string, left-padding with zeros to minDigits; 7 with
    /// minDigits 2 gives 07.
    /// </summary>
    public static void Concat(this StringBuilder builder, int value, int minDigits = 1)
    {
        int digitCount = 0;
        int valueCopy = value;

        if(valueCopy < 0)
        {
            // int.MinValue stays negative after negation, so the digit loop would misbehave for
            // that value.
            valueCopy = -valueCopy;
            value = -value;
            builder.Append("-");
        }

        // count number of digits to output
        do
        {
            valueCopy /= 10;
            digitCount++;
        } while(valueCopy > 0);

        // pad with zeroes, if required
        builder.Append('0', minDigits > digitCount? minDigits : digitCount);

        // strings are constructed left to right, so fill the string
        // from right to left
        int writeIndex = builder.Length;
        do
        {
            builder[--writeIndex] = digits[value % 10];
            value /= 10;
        } while(value > 0);
    }
}
