using System;

namespace CSharpUtils
{
    /// <summary>
    /// Gives an enum member a text, read back by StringEnum.GetString.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    public class StringEnum
    {
        /// <summary>
        /// The StringValue text of the member, or its name when it has none.
        /// </summary>
        public static string GetString(Enum value)
        {
            var attributes = (StringValueAttribute[])value.GetType().GetField(value.ToString())
                .GetCustomAttributes(typeof(StringValueAttribute), false);
            return attributes.Length > 0 ? attributes[0].Value : value.ToString();
        }
    }
}
