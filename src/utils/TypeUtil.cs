using System.Text;

namespace meldenex.utils
{
    public static class TypeUtil
    {
        /// <summary>
        /// The display name of an enum name: "BasicCircuitBoard" reads "Basic Circuit Board".
        /// </summary>
        public static string GetTypeString(string type)
        {
            StringBuilder sb = new StringBuilder(type.Length + 4);
            for (int i = 0; i < type.Length; i++)
            {
                char c = type[i];
                if (i > 0 && char.IsUpper(c) && char.IsLower(type[i - 1]))
                {
                    sb.Append(' ');
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
