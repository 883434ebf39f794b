/*
 * Extension methods read a DescriptionAttribute from an enum member through reflection and return
 * its icon type or one of its text fields. Every getter goes through GetAttributeOfType, which
 * finds the declared member whose name equals the value's ToString and returns that member's
 * attribute of the requested type. When the member has no attribute, GetIconType returns
 * SingleTone, GetDescription returns null and the other text getters return an empty string.
 */
using System;
using System.Linq;
using System.Reflection;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Put on enum members to carry an icon type and eleven text slots. GetDescription reads Text,
    /// GetSecondaryDescription reads SecondaryText, and GetDescription2 through GetDescription10
    /// read the matching numbered slot.
    /// </summary>
    public class DescriptionAttribute : Attribute
    {
        public IconType IconType { get; set; }
        public string Text { get; set; }
        public string SecondaryText { get; set; }
        public string Text2 { get; set; }
        public string Text3 { get; set; }
        public string Text4 { get; set; }
        public string Text5 { get; set; }
        public string Text6 { get; set; }
        public string Text7 { get; set; }
        public string Text8 { get; set; }
        public string Text9 { get; set; }
        public string Text10 { get; set; }
    }

    public static class EnumsHelper
    {
        public static T GetAttributeOfType<T>(this Enum enumVal) where T : System.Attribute
        {
            var type = enumVal.GetType();
            // First throws InvalidOperationException when no declared member has that name. This
            // happens for a value whose ToString is not a single member name, such as an undefined
            // number like "7" or a combined flags value like "A, B".
            var memInfo = type.GetTypeInfo().DeclaredMembers.Where(x => x.Name == enumVal.ToString()).First();
            // Yields null when the member has no attribute of type T, and each getter below checks
            // for that before reading a field.
            return memInfo.GetCustomAttribute<T>();
        }

        public static IconType GetIconType(this Enum enumVal)
        {
            var attribute = enumVal.GetAttributeOfType<DescriptionAttribute>();
            if (attribute == null)
            {
                // Members without the attribute default to the SingleTone icon type.
                return IconType.SingleTone;
            }

            return attribute.IconType;
        }

        public static string GetDescription(this Enum enumVal)
        {
            var attribute = enumVal.GetAttributeOfType<DescriptionAttribute>();
            if (attribute == null)
            {
                // Returns null here, while the other text getters return string.Empty in the same
                // case.
                return default(string);
            }

            return attribute.Text;
        }

        public static string GetSecondaryDescription(this Enum enumVal)
        {
            var attribute = enumVal.GetAttributeOfType<DescriptionAttribute>();
            if (attribute == null)
            {
                return string.Empty;
            }

            // Even when the attribute exists, this can still be null if SecondaryText was never
            // set on it.
            return attribute.SecondaryText;
        }

        public static string GetDescription2(this Enum enumVal)
        {
            var attribute = enumVal.GetAttributeOfType<DescriptionAttribute>();
            if (attribute == null)
            {
                return string.Empty;
            }

            return attribute.Text2;
        }

        public static string GetDescription3(this Enum enumVal)
        {
            var attribute = enumVal.GetAttributeOfType<DescriptionAttribute>();
            if (attribute == null)
            {
                return string.Empty;
            }

            return attribute.Text3;
        }

        public static string GetDescription4(this Enum enumVal)
        {
            var attribute = enumVal.GetAttributeOfType<DescriptionAttribute>();
            if (attribute == null)
            {
                return string.Empty;
            }

            return attribute.Text4;
        }

        public static string GetDescription5(this Enum enumVal)
        {
            var attribute = enumVal.GetAttributeOfType<DescriptionAttribute>();
            if (attribute == null)
            {
                return string.Empty;
            }

            return attribute.Text5;
        }

        public static string GetDescription6(this Enum enumVal)
        {
            var attribute = enumVal.GetAttributeOfType<DescriptionAttribute>();
            if (attribute == null)
            {
                return string.Empty;
            }

            return attribute.Text6;
        }

        public static string GetDescription7(this Enum enumVal)
        {
            var attribute = enumVal.GetAttributeOfType<DescriptionAttribute>();
            if (attribute == null)
            {
                return string.Empty;
            }

            return attribute.Text7;
        }

        public static string GetDescription8(this Enum enumVal)
        {
            var attribute = enumVal.GetAttributeOfType<DescriptionAttribute>();
            if (attribute == null)
            {
                return string.Empty;
            }

            return attribute.Text8;
        }

        public static string GetDescription9(this Enum enumVal)
        {
            var attribute = enumVal.GetAttributeOfType<DescriptionAttribute>();
            if (attribute == null)
            {
                return string.Empty;
            }

            return attribute.Text9;
        }

        public static string GetDescription10(this Enum enumVal)
        {
            var attribute = enumVal.GetAttributeOfType<DescriptionAttribute>();
            if (attribute == null)
            {
                return string.Empty;
            }

            return attribute.Text10;
        }
    }
}
