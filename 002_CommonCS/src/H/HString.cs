/*
 * Splits a delimited string into an ArrayList and finds the first numeric character in a string.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Collections;

namespace H {
    public class HString {
        public HString() {
        }
        /// <summary>
        /// Clears alResult, then adds each non-empty piece that follows a delimiter; text before
        /// the first delimiter is dropped. For example, "a,b,,c" with "," gives b and c.
        /// </summary>
        public static void ParseStringToList(string sSource, string sDelimiter, ArrayList alResult) {
            alResult.Clear();
            while (sSource.IndexOf(sDelimiter) > -1) {
                sSource = sSource.Remove(0, sSource.IndexOf(sDelimiter) + sDelimiter.Length);
                string s;
                if (sSource.IndexOf(sDelimiter) < 0) {
                    s = sSource;
                    sSource = string.Empty;
                }
                else {
                    s = sSource.Substring(0, sSource.IndexOf(sDelimiter));
                    sSource = sSource.Remove(0, sSource.IndexOf(sDelimiter));
                }

                if (s != string.Empty) {
                    alResult.Add(s);
                }
            }
        }
        /// <summary>
        /// Returns the index of the first digit or '.', or -1 if there is none.
        /// </summary>
        public static int IndexOfNum(string s) {
            char[] ac = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '.' };
            return s.IndexOfAny(ac);
        }
    }
}
