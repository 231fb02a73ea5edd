/*
 * Small int helpers: the larger of two numbers, and a capped count label, e.g. 150 with the
 * default max of 99 gives "99+".
 */
namespace quavelix.Data.Extensions
{
    public static class IntExtensions
    {
        public static int MaxOf(this int num1, int num2)
        {
            return num1 > num2 ? num1 : num2;
        }

        public static string MaxWithPlus(this int num, int max = 99)
        {
            if (num > max)
            {
                return max + "+";
            }

            return num.ToString();
        }
    }
}
