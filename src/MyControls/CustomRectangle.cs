using System;
using System.ComponentModel;
using System.Globalization;

namespace MyControls
{
    /// <summary>
    /// 时钟表盘的位置和大小。可由字符串"X, Y, Width, Height"转换（资源文件中这样保存）。
    /// </summary>
    [TypeConverter(typeof(CustomRectangleConverter))]
    public class CustomRectangle
    {
        public CustomRectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class CustomRectangleConverter : TypeConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null) return base.ConvertFrom(context, culture, value);
            string[] parts = text.Split(',');
            if (parts.Length != 4) throw new FormatException("CustomRectangle格式应为 X, Y, Width, Height：" + text);
            return new CustomRectangle(int.Parse(parts[0].Trim(), CultureInfo.InvariantCulture), int.Parse(parts[1].Trim(), CultureInfo.InvariantCulture),
                int.Parse(parts[2].Trim(), CultureInfo.InvariantCulture), int.Parse(parts[3].Trim(), CultureInfo.InvariantCulture));
        }
    }
}
