/*
 * Decides whether SMS content needs splitting and splits it into numbered parts. The part size of
 * 67 UCS2 characters, which is 134 bytes, leaves room for the 6-byte concatenation header that
 * CMPPClient.Submit adds, within the 140-byte payload.
 */
using System.Collections.Generic;

namespace TalveLia.SMS.BusinessFactory
{
    /// <summary>
    /// 长短信拆分：一条短信容纳70个UCS2字符；更长的内容按67个字符一条拆开，从1编号
    /// </summary>
    public static class MTFactory
    {
        public const int SingleLength = 70;
        public const int PartLength = 67;

        /// <summary>
        /// 内容需要拆分时返回true
        /// </summary>
        public static bool checkSplitSMSContent(string content)
        {
            // A null content returns false. Exactly 70 characters returns false, and 71 returns
            // true.
            return content != null && content.Length > SingleLength;
        }

        public static Dictionary<int, string> SplitContent(string content)
        {
            Dictionary<int, string> parts = new Dictionary<int, string>();
            // Example: 150 characters give part 1 = characters 0–66, part 2 = 67–133, and part 3 =
            // 134–149 (16 characters). An empty string gives an empty dictionary.
            for (int i = 0; i < content.Length; i += PartLength)
            {
                parts.Add(parts.Count + 1, content.Substring(i, System.Math.Min(PartLength, content.Length - i)));
            }
            return parts;
        }
    }
}
