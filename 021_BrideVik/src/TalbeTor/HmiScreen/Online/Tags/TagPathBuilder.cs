using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace TalbeTor.HmiScreen.Online.Tags
{
    /// <summary>
    /// Builds the CIP request path of a Logix tag name such as "Program:Main.Motor[2].Speed": one
    /// ANSI extended symbolic segment (0x91) per dotted name part, padded to an even length, and
    /// one member segment (0x28, 0x29 or 0x2A by size) per array index.
    /// </summary>
    public static class TagPathBuilder
    {
        public static byte[] BuildTagPath(string tagName)
        {
            var path = new List<byte>();
            foreach (string part in tagName.Split('.'))
            {
                int bracket = part.IndexOf('[');
                string name = bracket < 0 ? part : part.Substring(0, bracket);
                byte[] nameBytes = Encoding.ASCII.GetBytes(name);
                path.Add(0x91);
                path.Add((byte)nameBytes.Length);
                path.AddRange(nameBytes);
                if (nameBytes.Length % 2 == 1)
                {
                    path.Add(0x00);
                }
                if (bracket < 0)
                {
                    continue;
                }
                foreach (string indexText in part.Substring(bracket + 1).TrimEnd(']').Split(','))
                {
                    uint index = uint.Parse(indexText.Trim(), CultureInfo.InvariantCulture);
                    if (index <= 0xFF)
                    {
                        path.Add(0x28);
                        path.Add((byte)index);
                    }
                    else if (index <= 0xFFFF)
                    {
                        path.Add(0x29);
                        path.Add(0x00);
                        path.AddRange(BitConverter.GetBytes((ushort)index));
                    }
                    else
                    {
                        path.Add(0x2A);
                        path.Add(0x00);
                        path.AddRange(BitConverter.GetBytes(index));
                    }
                }
            }
            return path.ToArray();
        }
    }
}
