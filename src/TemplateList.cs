/*
 * Converts between doubles and short strings made of a number and a suffix. Each step through the
 * templates list stands for one more factor of 1000: an empty entry or a single entry counts as
 * one step, and an entry with a hyphen counts as a run of two-letter suffixes whose second letters
 * go from the first end to the last. ParseToString picks the suffix for a value, and ParseToNumber
 * turns the suffix back into a power of ten.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu()]
public class TemplateList : ScriptableObject
{
    public List<string> templates;

    /// <summary>
    /// Expects the number and suffix separated by whitespace, as in "12.3 K". With no suffix the
    /// number is returned as it is, and a suffix that matches nothing leaves the exponent at 0.
    /// </summary>
    public double ParseToNumber(string stringNumber)
    {
        var splitString = stringNumber.Split();
        double number = double.Parse(splitString[0]);

        if(splitString.Length > 1)
        {
            string shortHand = splitString[1];

            int numberOfShortHand = 0;

            //Number of shorthand
            int halfNumber = 0;
            //Get number of half shorthand
            int totalNumberHalf = 0;
            // A two-letter suffix that is not itself a template is looked up through the first
            // template whose first letter matches, which is taken as the run it belongs to.
            if (shortHand.Length == 2 && !templates.Exists((x) => { return x == shortHand; }))
            {
                numberOfShortHand = templates.FindIndex((x) => { return x.Length > 0 && x[0] == shortHand[0]; });
                for (int i = 0; i <= numberOfShortHand; i++)
                {
                    if (templates[i].Equals(string.Empty))
                    {
                        continue;
                    }
                    var splitShorthand = templates[i].Split('-');
                    if (splitShorthand.Length < 2)
                    {
                        totalNumberHalf++;
                        continue;
                    }
                    else
                    {
                        if (numberOfShortHand == i)
                        {
                            // With templates "", "K", "aa-az" and suffix "ad": "" is skipped, "K"
                            // makes totalNumberHalf 1, and at the run the exponent is ('d' - 'a' +
                            // 1 + 1) * 3 = 15.
                            halfNumber = (((int)shortHand[1] - (int)splitShorthand[0][1] + 1 + totalNumberHalf) * 3);
                            break;
                        }
                        else
                        {
                            totalNumberHalf += ((int)splitShorthand[1][1] - (int)splitShorthand[0][1]) + 1;
                        }
                    }
                }
            }
            else
            {
                numberOfShortHand = templates.FindIndex((x) => { return x == shortHand; });
                for (int i = 0; i <= numberOfShortHand; i++)
                {
                    // Here an empty template splits into one part and so counts as a step; with
                    // "", "K" and suffix "K" the exponent is 1 * 3 = 3.
                    var splitShorthand = templates[i].Split('-');
                    if (splitShorthand.Length < 2)
                    {
                        if (numberOfShortHand == i)
                        {
                            halfNumber = totalNumberHalf * 3;
                            break;
                        }
                        else
                        {
                            totalNumberHalf++;
                            continue;
                        }
                    }
                    else
                    {
                        totalNumberHalf += ((int)splitShorthand[1][1] - (int)splitShorthand[0][1] + 1);
                    }
                }
            }
            //Calculate Actual half number from number of shorthand
            return number * System.Math.Pow(10, halfNumber);
        }
        else
        {
            return number;
        }
    }

    public string ParseToString(double number)
    {
        if (number == 0)
        {
            return "0";
        }
        if (number < 1000)
        {
            return $"{(int) number:N0}";
        }

        double zeroCount = System.Math.Log10(number);
        double modZeroCount = zeroCount % 3;
        // usedZero is the exponent rounded down to a multiple of 3: 12345 gives a log10 of about
        // 4.09 and a usedZero of 3.
        int usedZero = (int)(zeroCount - modZeroCount);
        //Number of shortHands
        int numberOfShortHands = 0;
        //Shorthand
        string shortHand = "";
        //Find shorthand
        for (int i = 0; i < templates.Count; i++)
        {
            if (templates[i].Equals(string.Empty))
            {
                if (usedZero / 3 == 0)
                {
                    shortHand = templates[0];
                    break;
                }
                numberOfShortHands++;
                continue;
            }
            var splitShorthand = templates[i].Split('-');
            if (splitShorthand.Length < 2)
            {
                if (usedZero / 3 < numberOfShortHands + 1)
                {
                    shortHand = templates[i];
                    break;
                }
                else
                {
                    numberOfShortHands++;
                }
            }
            else
            {
                int numberCount = ((int)splitShorthand[1][1] - (int)splitShorthand[0][1]) + 1;
                if (usedZero / 3 < numberOfShortHands + numberCount)
                {
                    // Builds the suffix inside a run: with "" and "K" before "aa-az" and usedZero
                    // 15, the offset is 5 - 2 = 3, which gives "ad".
                    shortHand = $"{splitShorthand[0][0]}{(char)((int)splitShorthand[0][1] + (usedZero/3) - numberOfShortHands)}";
                    break;
                }
                numberOfShortHands += numberCount;
            }
        }

        var returnNumber = number / System.Math.Pow(10, usedZero);

        // 12345 divided by 10^3 is 12.345, shown as "12.3K"; 12000 gives "12.0", whose ".0" is
        // removed to leave "12K". If no template fits, the suffix stays empty.
        return $"{returnNumber.ToString("0.0").Replace(".0", "")}{shortHand}";
    }

    private int ZeroCount(double number)
    {
        if(number < 10)
        {
            return 0;
        }
        int count = 0;
        while (number >= 10)
        {
            number /= 10;
            count++;
        }
        return count;
    }

    public int ZeroCount2(double number)
    {
        // For 1000 this gives 2 and for 1001 it gives 3, while ZeroCount gives 3 for both.
        return (int)System.Math.Ceiling(System.Math.Log10(number))-1;
    }

    /// <summary>
    /// Maps x to 0 at edge0 and to 1 at edge1, applying the cubic 3t² - 2t³ to the clamped fraction
    /// t.
    /// </summary>
    public static double SmoothStep(double edge0, double edge1, double x)
    {
        x = Clamp((x - edge0) / (edge1 - edge0), 0, 1);
        return x * x * (3 - 2 * x);
    }

    public static double Clamp(double x, double lowerlimit, double upperlimit)
    {
        if (x < lowerlimit)
            x = lowerlimit;
        if (x > upperlimit)
            x = upperlimit;
        return x;
    }
}
